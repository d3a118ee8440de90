/*
 * Builds editable levels for the editor: both overloads give each machine id a menu entry with an
 * unlimited count, then take description, gravity and placed machines from a stored LevelIO, or
 * start with an empty level.
 */
using System;
using System.Linq;
using System.Windows;

namespace LevelDefinition
{
    public static class LevelsForEditorManager
    {
        /// <summary>
        /// Default gravity (0, 20) for levels built without a pattern; setting BaseGravity changes
        /// it for every later such load.
        /// </summary>
        private static Point baseGravity = new Point(0, 20);
        public static Point BaseGravity { get { return LevelsForEditorManager.baseGravity;  } set { LevelsForEditorManager.baseGravity = value; } }

        public static Level load(Guid[] allMachines, LevelIO pattern)
        {
            ForMenuInfo[] unlockedMachines = new ForMenuInfo[allMachines.Length];
            for (int i = 0; i < allMachines.Length; i++ )
                unlockedMachines[i] = new ForMenuInfo(allMachines[i], float.PositiveInfinity);

            // A null AllMachinesInLevel makes the Level constructor throw.
            return new Level(pattern.Description, true, pattern.Gravity, pattern.AllMachinesInLevel, unlockedMachines);
        }

        public static Level load(Guid[] allMachines)
        {
            ForMenuInfo[] unlockedMachines = new ForMenuInfo[allMachines.Length];
            for (int i = 0; i < allMachines.Length; i++)
                unlockedMachines[i] = new ForMenuInfo(allMachines[i], float.PositiveInfinity);

            return new Level("", true, baseGravity, new ForGameInfo[0], unlockedMachines);
        }
    }
}
