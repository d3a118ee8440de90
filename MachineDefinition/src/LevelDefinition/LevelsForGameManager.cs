using System;
using System.Collections.Generic;
using System.Linq;

namespace LevelDefinition
{
    /// <summary>
    /// Builds a playable level: locked machines stay on the board, unlocked ones are folded into
    /// menu entries counted by ID.
    /// </summary>
    public static class LevelsForGameManager
    {
        public static Level load(LevelIO pattern)
        {
            List<ForGameInfo> lockedMachines = new List<ForGameInfo>();
            List<ForMenuInfo> unlockedMachines = new List<ForMenuInfo>();
            int index;
            ForMenuInfo menuEntry;
            // Each unlocked occurrence of an ID adds 1 to that entry; for example three unlocked
            // copies of one ID give a single entry with Count 3.
            foreach (ForGameInfo machine in pattern.AllMachinesInLevel)
            {
                //pokud jsou nějaké nezamčené přidám je do seznamu zamčených
                if (machine.Locked)
                    lockedMachines.Add(machine);
                else //jinak zkonroluji zki nemam zakládat nový záznam v tabulce a přidám ho
                {
                    index = unlockedMachines.FindIndex(i => i.ID.Equals(machine.ID));
                    if (index > -1)
                    {
                        // ForMenuInfo is a struct, so menuEntry is a copy; the count change lives
                        // only in menuEntry and must be written back into the list.
                        menuEntry = unlockedMachines[index];
                        menuEntry.incCount();
                        // A null Task throws here; tasks of kind None are not recorded.
                        if (!machine.Task.TypeOfCondition.Equals(ConditionsKind.None))
                            menuEntry.addTask(machine.Task);
                        // Removing and re-appending moves the updated entry to the end of the menu
                        // order.
                        unlockedMachines.RemoveAt(index);
                        unlockedMachines.Add(menuEntry);
                    }
                    else
                    {
                        unlockedMachines.Add(new ForMenuInfo(machine.ID, 1));
                        if (!machine.Task.TypeOfCondition.Equals(ConditionsKind.None))
                            unlockedMachines[unlockedMachines.Count - 1].addTask(machine.Task);
                    }
                }
            }
            return new Level(pattern.Description, false, pattern.Gravity, lockedMachines.ToArray(), unlockedMachines.ToArray());
        }
    }
}
