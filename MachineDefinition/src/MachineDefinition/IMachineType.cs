using System;
using System.Collections.Generic;

namespace MachineDefinition
{
    /// <summary>
    /// Logic type of a machine, from which game instances are created.
    /// </summary>
    public interface IMachineType
    {
        /// <summary>
        /// Seznam přípustných dodatků pro tuto logickou reprezentaci
        /// </summary>
        List<IMachineType> AdditionalParts { get; }

        /// <summary>
        /// Metoda, která udává aplikaci, že bude-li se používat novější verze tohoto stroje
        /// (tato starší verze tedy patřit bude hibernovanému prostředí)
        /// </summary>
        void startUsing();

        /// <summary>
        /// Metoda, která aplikaci vyžaduje, že se staršími verzemi tohoto stroje se už nebude pracovat
        /// (tato starší verze tedy nebude potřeba neblo nepatří už novějšímu prostředí)
        /// </summary>
        void stopUsing();

        /// <summary>
        /// Metoda sloužící pro pojmenování abstraktního stroje, ke včemuž tento typ stroje náleží
        /// </summary>
        IAbstractMachine Parent { get; }

        /// <summary>
        /// Metoda pro vytvoření instance zdejšího typu stroje
        /// </summary>
        /// <returns>Vrací instanci zadaného typu stroje</returns>
        IMachine createInstance();

        /// <summary>
        /// Identifikátor typu stroje (identifikátor na jeho stažení, apod...)
        /// </summary>
        Guid ID { get; }

        /// <summary>
        /// Databáze, kam se má při instanciaci strojům přiřadit MachineID
        /// </summary>
        String Episode { get; }
    }
}
