/*
 * Looks up abstract machines by id in MainWindow.allAbstractMachines for machines given this
 * object as communicator.
 */
using System;
using MachineDefinition;

namespace MachineBuilder
{
    internal class AppMachineCommunication : IAppMachineCommunication
    {
        #region IAppMachineCommunication Members

        public IAbstractMachine getAbstractMachine(Guid id)
        {
            return MainWindow.allAbstractMachines[id];
        }

    
        #endregion
    }
}
