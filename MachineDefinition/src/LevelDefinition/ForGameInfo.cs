using System;
using System.Windows;

namespace LevelDefinition
{
    /// <summary>
    /// Machine placement in a saved level; Locked decides whether it stays on the board or goes
    /// into the menu.
    /// </summary>
    [Serializable()]
    public struct ForGameInfo
    {
        public ForGameInfo(Guid id, Condition task, Point position, int scaleX, int scaleY, bool locked)
        {
            this.id = id;
            // Condition is a class, so copies of this struct share one task object.
            this.task = task;
            this.position = position;
            this.scaleX = scaleX;
            this.scaleY = scaleY;
            this.locked = locked;
        }

        private Guid id;
        /// <summary>
        /// Identifikátor stroje, který má být použit pro načtení jeho logické části ze souboru
        /// </summary>
        public Guid ID { get { return this.id; } set { this.id = value; } }

        private Condition task;
        /// <summary>
        /// Úkol spjatý s tímto strojem do této hry
        /// </summary>
        public Condition Task { get { return this.task; } set { this.task = value; } }

        private Point position;
        /// <summary>
        /// Pozice, na které se stroj nachází v této hře
        /// </summary>
        public Point Position { get { return this.position; } set { this.position = value; } }

        private int scaleX;
        /// <summary>
        /// Škálovaní v rámci osy X
        /// </summary>
        public int ScaleX { get { return this.scaleX; } set { this.scaleX = value; } }

        private int scaleY;
        /// <summary>
        /// Škálovaní v rámci osy Y
        /// </summary>
        public int ScaleY { get { return this.scaleY; } set { this.scaleY = value; } }

        private bool locked;
        public bool Locked { get { return this.locked; } set { this.locked = value; } }

        /// <summary>
        /// The hash is not built from the fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is ForGameInfo)
            {
                // Task is compared with Condition.Equals, which Condition does not override here,
                // so two tasks are equal only when they are the same object or both null.
                if (((ForGameInfo)obj).ID.Equals(ID))
                    if (object.Equals(((ForGameInfo)obj).Task, Task))
                        if (((ForGameInfo)obj).Position.Equals(Position))
                            if (((ForGameInfo)obj).ScaleX.Equals(ScaleX))
                                if (((ForGameInfo)obj).ScaleY.Equals(ScaleY))
                                    if (((ForGameInfo)obj).Locked.Equals(Locked))
                                        return true;
                return false;
            }
            else
                return false;
        }
    }
}
