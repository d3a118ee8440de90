/*
 * Holds one level: its description, an editable flag, gravity and two machine tables, one of
 * placed machines and one of menu entries. The constructor copies both arrays into private lists,
 * and the getters return new arrays, so changing a returned array leaves the level unchanged; only
 * Gravity can be replaced later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LevelDefinition
{
    public class Level
    {
        private string description;
        private bool editable;
        private Point gravity;
        /// <summary>
        /// Zamčené stroje --- nalezají se pouze v inGameMT
        /// </summary>
        private List<ForGameInfo> inGameMT;
        private List<ForMenuInfo> inMenuMT;

        public Level(string description, bool editable, Point gravity, ForGameInfo[] inGameMT, ForMenuInfo[] inMenuMT)
        {
            this.description = description;
            this.editable = editable;
            this.gravity = gravity;
            // A null array throws here, because the List constructor rejects null.
            this.inGameMT = new List<ForGameInfo>(inGameMT);
            this.inMenuMT = new List<ForMenuInfo>(inMenuMT);
        }

        public string Description { get { return this.description; } }
        public bool Editable { get { return this.editable; } }
        public Point Gravity { get { return this.gravity; } set { this.gravity = value; } }

        public ForGameInfo[] InGameMT { get { return this.inGameMT.ToArray(); } }
        public ForMenuInfo[] InMenuMT { get { return this.inMenuMT.ToArray(); } }
    }
}
