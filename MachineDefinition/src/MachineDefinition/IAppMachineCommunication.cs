using System;
using MachineDefinition;

namespace MachineDefinition
{
    /// <summary>
    /// Rozhraní pro třídu, která komunikuje s aplikací
    /// </summary>
    public interface IAppMachineCommunication
    {
        /// <summary>
        /// Metoda, která má za úkol najít a předat požadovaný abstraktní stroj
        /// </summary>
        /// <param name="id">Id požadovaného stroje</param>
        /// <returns>Požadovaný abstraktní stroj</returns>
        IAbstractMachine getAbstractMachine(Guid id);
    }
}
