using GraphicIO;

namespace SignalLogic
{
    /// <summary>
    /// interface for machines, which is used for logic.cs. It
    /// tells others what methods are callable.
    /// </summary>
    public interface ICodeMachine
    {
        /// <summary>
        /// Integer variables of the machine; expressions read and write them by index into this
        /// array.
        /// </summary>
        int[] IntVar { get; set; }
        string[] StringVar { get; set; }
        int State { get; set; }
        void setSentSignal(string sentSignalName);
        void unsetSentSignal(string sentSignalName);
        void setPicture(int index);
        void destroySelf();
        /// <summary>
        /// Spawns a machine identified by id at the given position, with its own direction and
        /// force.
        /// </summary>
        void createMachine(string id, int positionX, int positionY, int direction, int force);
        void move(int direction, int force);
        void push(int direction, int force);
        /// <summary>
        /// Read-only integers come through this call by position, not through IntVar.
        /// </summary>
        int getReadOnlyIntVar(int position);
        bool isFalling();
        bool hasStarted();
        bool verticallyFlipped();
        bool horizontallyFlipped();
        double ID { get; }
    }
}
