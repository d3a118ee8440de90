using System;
using GraphicIO;
using System.Windows;

namespace MachineDefinition
{
    /// <summary>
    /// Visual parts of one machine, each placed at an offset from the machine position.
    /// </summary>
    public class VisibleInWorld
    {
        private string name;
        public string Name { get { return name; } set { name = value; } }

        private Object[] vizualization;
        public Object[] Vizualization { get { return vizualization; } set { this.vizualization = value; } }

        private Point[] relativePositionsOfParts;

        public VisibleInWorld(string name, Object[] vizualization, Point[] relativePositionsOfParts)
        {
            this.name = name;
            this.vizualization = vizualization;
            this.relativePositionsOfParts = relativePositionsOfParts;
        }

        /// <summary>
        /// Metoda pro update všech viditelných tvarů tohoto stroje
        /// </summary>
        /// <param name="machine">Stroj</param>
        public void update(IGraphicMachine machine)
        {
            //načtu parametry stroje
            Point position = machine.getPosition();
            // vizualization must hold at least as many elements as there are offsets, or the
            // indexing below throws.
            double angle = machine.getRotation();
            //inicializuju package pro aktualizaci viditelných objektů stroje
            VisibleGroupInWorldInfo info = new VisibleGroupInWorldInfo();
            //úhel, o kterých se mají otočit všechny veidelné objekty okolo svého středu
            info.angle = angle;
            info.visibles = new VisibleInWorldInfo[relativePositionsOfParts.Length];
            for (int i = 0; i < relativePositionsOfParts.Length; i++)
            {
                info.visibles[i] = new VisibleInWorldInfo();
                // Offset (3, -2) on a machine at (10, 10) puts the part at (13, 8).
                info.visibles[i].position.X = position.X + relativePositionsOfParts[i].X;
                info.visibles[i].position.Y = position.Y + relativePositionsOfParts[i].Y;
                // The rotation centre is the negated offset, (-3, 2) in that example, so the part
                // turns around the machine position and not around itself.
                info.visibles[i].rotationCenter.X = -relativePositionsOfParts[i].X;
                info.visibles[i].rotationCenter.Y = -relativePositionsOfParts[i].Y;
                info.visibles[i].visible = vizualization[i];
            }
            machine.updateVisible(info);
        }
    }
    /// <summary>
    /// Update packet passed to IGraphicMachine.updateVisible; one angle applies to every part.
    /// </summary>
    public class VisibleGroupInWorldInfo
    {
        /// <summary>
        /// Viditelné prvky, které mají být k dispozici
        /// </summary>
        public VisibleInWorldInfo[] visibles;

        /// <summary>
        /// Úhel, o který se mají viditlené tvary otočit
        /// </summary>
        public double angle;
    }
    public class VisibleInWorldInfo
    {
        /// <summary>
        /// Viditelný tvar, který má být k dispozici
        /// </summary>
        public Object visible;

        /// <summary>
        /// Pozice, na které se má viditelný tvar nacházet
        /// </summary>
        public Point position;

        /// <summary>
        /// Pozice, okolo které se má viditelný tvar otáčet
        /// </summary>
        public Point rotationCenter;
    }
}
