using GraphicIO;
using System.Windows;

namespace MachineDefinition
{
    /// <summary>
    /// Shape and colour description handed to the graphic side.
    /// </summary>
    public interface VisibleObject
    {
        /// <summary>
        /// Generátor viditelné grafiky
        /// </summary>
        GraphicIO.Shape Visible { get; }

        /// <summary>
        /// Barva, které má viditelný tvar mít
        /// </summary>
        GraphicIO.Paint VisibleColor { get; }
        
        /// <summary>
        /// Pozice, ke které se mají všechny viditelné tvary a interakční body orientovat
        /// </summary>
        Point RotationCenter { get; }

        /// <summary>
        /// Úhel, o který se mají viditelné tvary a interakční points otáčet
        /// </summary>
        double Angle { get; }
    }
}
