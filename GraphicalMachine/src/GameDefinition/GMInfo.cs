/*
 * Holds the saved state of one placed machine: its type, win condition, position, lock flag and
 * X/Y scale. Game.save builds one record per machine. Game.load and Game.reload pass the stored
 * values back to GraphicMachineType.addMachineToGame to rebuild the machine.
 */
using System;
using LevelDefinition;
using System.Windows;
using GraphicalMachine;
using Condition = LevelDefinition.Condition;

namespace GameDefinition
{
    class GMInfo
    {
        #region members
        private Point position;
        
        private GraphicMachineType pattern;

        private Boolean isLocked;

        private int scaleX;
        private int scaleY;

        private Condition machineCondition;
        #endregion

        internal Point Position
        {
            get { return position; }
        }

        internal GraphicMachineType Pattern
        {
            get { return pattern; }
        }

        internal bool IsLocked
        {
            get { return isLocked; }
        }

        internal int ScaleX
        {
            get { return scaleX; }
        }

        internal int ScaleY
        {
            get { return scaleY; }
        }

        internal Condition MachineCondition
        {
            get { return machineCondition; }
        }

        /// <summary>
        /// Values are stored as given, with no checks. The pattern is the type that later recreates
        /// the machine.
        /// </summary>
        internal GMInfo(GraphicMachineType pattern, Condition machinesCondition, Point position, Boolean isLocked, int scaleX, int scaleY)
        {
            this.pattern = pattern;
            this.machineCondition = machinesCondition;
            this.position = position;
            this.isLocked = isLocked;
            this.scaleX = scaleX;
            this.scaleY = scaleY;
        }
    }
}
