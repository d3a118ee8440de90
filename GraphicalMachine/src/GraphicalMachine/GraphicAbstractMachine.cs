/*
 * Describes the graphic layer as an abstract machine with a fixed id, the name and editing class
 * "Graphic", and SelfSufficient false. It holds at most one additional part and stores the
 * communicator handed to it through setCommunicator.
 */
using System;
using System.Collections.Generic;
using MachineDefinition;
using System.Windows;
using GeneralTools;
using Microsoft.Xna.Framework;

namespace GraphicalMachine
{
    class GraphicAbstractMachine : IGraphicAbstractMachine
    {
        #region IGraphicAbstractMachine Members


        #region members
        private Guid id = new Guid("60b63e1a-fcf8-40ac-a2d3-b33610fd3f3e");
        /// <summary>
        /// Created with capacity 1; setAdditionalPart keeps the list at exactly one entry.
        /// </summary>
        private List<IAbstractMachine> additionalParts = new List<IAbstractMachine>(1);
        private IAppMachineCommunication communicator;
        #endregion

        public List<IAbstractMachine> AdditionalParts
        {
            get { return additionalParts; }
        }

        public string EditingClass
        {
            get { return "Graphic"; }
        }

        public IMachineType loadMT(MachineLogicWrapper MT)
        {
            return null;
        }

        public Guid ID
        {
            get { return id; }
        }

        public string Name
        {
            get { return "Graphic"; }
        }

        public Boolean SelfSufficient
        {
            get { return false; }
        }

        public void setCommunicator(IAppMachineCommunication newCommunicator)
        {
            communicator = newCommunicator;
        }

        public void initAdditionalParts()
        {

        }
        #region IAbstractMachine Members


        /// <summary>
        /// Clearing first replaces any earlier part, so only the most recently set part remains.
        /// </summary>
        public void setAdditionalPart(IAbstractMachine newAddPart)
        {
            additionalParts.Clear();
            additionalParts.Add(newAddPart);
        }

        #endregion

        #endregion

    }
}
