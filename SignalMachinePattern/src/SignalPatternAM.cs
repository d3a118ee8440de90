/*
 * Keeps the game-wide list of live signal machines in static members, and gives this machine kind
 * its fixed name and identity. Each SignalPatternM adds itself in placeToGame and removes itself
 * in removeFromGame. SignalPatternMT.stopUsing empties the whole list. loadMT turns a
 * SignalLogicWrapper into a SignalPatternMT that keeps this object as its parent.
 */
using System;
using System.Collections.Generic;
using MachineDefinition;
using SignalLogic;

namespace SignalMachinePattern
{
    public class SignalPatternAM : IAbstractMachine
    {
        public SignalPatternAM()
        {
        }

        /// <summary>
        /// The list is static, so every SignalPatternM reads the same list. logicalUpdate scans it
        /// to find other machines whose sent signals may overlap its own accepted signals.
        /// </summary>
        public static List<SignalPatternM> SignalMachinesInGame
        {
            get { return signalMachinesInGame; }
        }
        public static void register(SignalPatternM machineToRegister)
        {
            signalMachinesInGame.Add(machineToRegister);
        }
        public static void unregister(SignalPatternM machineToUnregister)
        {
            signalMachinesInGame.Remove(machineToUnregister);
        }
        /// <summary>
        /// Clears every registered machine, whichever type created it.
        /// </summary>
        public static void unregisterAll()
        {
            signalMachinesInGame.Clear();
        }

        public string EditingClass
        {
            get { return editingClass; }
        }
        public List<IAbstractMachine> AdditionalParts
        {
            get { return additionalParts; }
        }
        public bool SelfSufficient
        {
            get { return true; }
        }
        public string Name
        {
            get { return "SignalPattern"; }
        }
        public Guid ID
        {
            get { return id; }
        }
        /// <summary>
        /// MT must be a SignalLogicWrapper at runtime, or the cast throws InvalidCastException.
        /// </summary>
        public IMachineType loadMT(MachineLogicWrapper MT)
        {
            return new SignalPatternMT((SignalLogicWrapper)MT, this);
        }

        public void setCommunicator(IAppMachineCommunication newCommunicator)
        {
            communicator = newCommunicator;
        }

        public void initAdditionalParts()
        {
        }
        string editingClass = "SignalMachine";
        List<IAbstractMachine> additionalParts = new List<IAbstractMachine>();
        IAppMachineCommunication communicator;
        static List<SignalPatternM> signalMachinesInGame = new List<SignalPatternM>();
        static Guid id = new Guid("e6b86ea3-6479-48a2-b8d4-54bd6cbbdbc5");
    }
}
