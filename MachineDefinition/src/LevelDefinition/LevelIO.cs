/*
 * Serializable stored form of a level (description, gravity and the placed machines) that the game
 * and editor loaders turn into a Level.
 */
using System;
using System.Windows;

namespace LevelDefinition
{
    [Serializable()]
    public class LevelIO
    {
        private string description;
        public string Description { get { return this.description; } set { this.description = value; } }

        private Point gravity;
        public Point Gravity { get { return this.gravity; } set { this.gravity = value; } }

        private ForGameInfo[] allMachinesInLevel;
        public ForGameInfo[] AllMachinesInLevel { get { return this.allMachinesInLevel; } set { this.allMachinesInLevel = value; } }
    }
}
