using System;
using System.Collections.Generic;

namespace MachineDefinition
{
    /// <summary>
    /// Description of a machine kind that opens a saved logic part and names the class its editor
    /// must handle.
    /// </summary>
    public interface IAbstractMachine
    {
        /// <summary>
        /// Metoda pro základní načtení tohoto abstarktního stroje
        /// </summary>
        IMachineType loadMT(MachineLogicWrapper MT);

        /// <summary>
        /// Identifikátor tohoto stroje
        /// </summary>
        Guid ID { get; }

        /// <summary>
        /// Analogie k identifikátoru, slouží pro pojmenování tohoto stroje pro uživatele
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Hodnota, která udává, jestli jde o samostatný stroj
        /// </summary>
        bool SelfSufficient { get; }

        /// <summary>
        /// Seznam povolených podstrojů pro tento stroj
        /// </summary>
        List<IAbstractMachine> AdditionalParts { get; }

        /// <summary>
        /// Název editované třídy
        /// </summary>
        String EditingClass { get; }

        /// <summary>
        /// Metoda, která nastaví reference na komunikátora
        /// </summary>
        /// <param name="newCommunicator">Komunikátor</param>
        void setCommunicator(IAppMachineCommunication newCommunicator);

        /// <summary>
        /// Metoda, která provede onicializaci typů přípustných dodatků (příslušné komunikátory však musejí li pomocí komunikátoru
        /// inicializovány dříve)
        /// </summary>
        void initAdditionalParts();
    }
}
