using System;

namespace MachineDefinition
{
    /// <summary>
    /// Menu-facing description tying together a logic type and a graphic representation.
    /// </summary>
    public interface IGraphicMachineType
    {
        /// <summary>
        /// Název, pod kterým bude stroj viděn v nabídce
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Heslo ke stroji
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Popis funkce, která je stroji svěřena
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Jak bude stroj identifikován  - rozdělovacím list
        /// </summary>
        /// <returns>Id tohoto stroje v rámci  rozdělovacího listu tohoto typu strojů</returns>
        Guid getID();

        /// <summary>
        /// Jaký typ stroje je jeho logickou reprezentací
        /// </summary>
        IMachineType LogicPart { get; }

        /// <summary>
        /// Jaký typ stroje je jeho grafickou reprezentací
        /// </summary>
        object GraphicRepresentation { get; }
    }
}
