using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MachineDefinition
{
    /// <summary>
    /// Zaobalovací třída pro logickou část stroje, která zajišťuje serializaci
    /// </summary>
    [Serializable()]
    public class MachineLogicWrapper : ISerializable
    {
        /// <summary>
        /// Proměnná určující databázi, ve které jsou sengenerovány jednotlivé součásti
        /// </summary>
        private String episode;

        public String Episode { get { return episode; } set { episode = value; } }

        /// <summary>
        /// Id abstraktního stroje, který se má pro otevření této MT použít
        /// </summary>
        private Guid abstrackMachineID;

        public Guid AbstrackMachineID { get { return abstrackMachineID; } set { this.abstrackMachineID = value; } }

        /// <summary>
        /// Id stroje načteného souboru
        /// </summary>
        private Guid machineID;

        public Guid MachineID { get { return machineID; } set { this.machineID = value; } }

        /// <summary>
        /// Obsahuje všechny dodatečné editovatelné části stroje
        /// </summary>
        private MachineLogicWrapper[] additionalParts;

        public MachineLogicWrapper[] AdditionalParts { get { return this.additionalParts; } set { this.additionalParts = value; } }

        /// <summary>
        /// Public parameterless constructor for callers that fill the properties themselves.
        /// </summary>
        public MachineLogicWrapper() { }

        #region Serializace logictické části stroje
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // The keys must match those read in the constructor below; renaming one breaks files
            // already saved.
            info.AddValue("ID", machineID);
            info.AddValue("abstractMachineID",  abstrackMachineID);
            info.AddValue("episode", episode);
            info.AddValue("additionalParts", additionalParts);
        }

        /// <summary>
        /// Deserialization constructor; a missing key throws SerializationException.
        /// </summary>
        public MachineLogicWrapper(SerializationInfo info, StreamingContext ctxt)
        {
            machineID = (Guid)info.GetValue("ID", typeof(Guid));
            abstrackMachineID = (Guid)info.GetValue("abstractMachineID", typeof(Guid));
            episode = (String)info.GetValue("episode", typeof(String));
            // Parts nested inside are restored recursively through this same constructor.
            additionalParts = (MachineLogicWrapper[])info.GetValue("additionalParts", typeof(MachineLogicWrapper[]));
        }
        #endregion
    }
}
