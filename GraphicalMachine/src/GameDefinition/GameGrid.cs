using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GraphicalMachine;
using System.Windows;
using LevelDefinition;
using Microsoft.Xna.Framework;
using MachineBuilder;

namespace GameDefinition
{
    /// <summary>
    /// Implements grid on which games are played.
    /// </summary>
    class GameGrid : Grid
    {
        /// <summary>
        /// Current Level.
        /// </summary>
        private Level actLevel = null;
        /// <summary>
        /// Access to the currrent Level.
        /// </summary>
        public Level ActualLevel
        {
            get { return actLevel; }
        }
        /// <summary>
        /// Menu for choosing machines.
        /// </summary>
        public StackPanel menu;
        /// <summary>
        /// Game with machines and used machine types.
        /// </summary>
        private List<GraphicMachineType> usedMT = new List<GraphicMachineType>();
        /// <summary>
        /// Game on this grid.
        /// </summary>
        public Game game;
        /// <summary>
        /// Initialize game and menu.
        /// </summary>
        /// <param name="game">Game.</param>
        /// <param name="menu">Menu for choosing machines.</param>
        public void set(Game game, StackPanel menu)
        {
            this.menu = menu;
            this.game = game;
        }
        /// <summary>
        /// Starts game.
        /// </summary>
        /// <param name="level">Level with game definition.</param>
        /// <param name="gameLoop">Loop for game.</param>
        /// <exception cref="Exception">You do not have all required machines.</exception>
        public void start(Level level, GameLoop gameLoop)
        {
            // Both fields come only from set(); without them nothing is placed and the level is
            // not stored, so stop() later skips the machine types.
            if (game == null || menu == null)
            {
                MessageBox.Show("Game and menu are not initialized.");
                return;
            }
            // Stored before any machine is placed so that stop() can release the same machine
            // types even when this method throws partway through.
            this.actLevel = level;
            System.Windows.Point gravity = level.Gravity;
            game.start(new Vector2((float)gravity.X, (float)gravity.Y), level.Editable, gameLoop);
            //Add machines for game.
            bool hasAllMachines = true;
            //Add machines in menu.
            foreach (ForMenuInfo mt in level.InMenuMT)
            {
                // An unknown ID does not abort at once: the remaining machines are still placed
                // and a single exception is thrown at the end.
                if (!MainWindow.machineTypes.ContainsKey(mt.ID))
                {
                    hasAllMachines = false;
                    continue;
                }
                // A type hidden from the menu is still registered with this grid, but with a count
                // of zero.
                if (((GraphicMachineType)(MainWindow.machineTypes[mt.ID])).isVisibleInMenu())
                    ((GraphicMachineType)(MainWindow.machineTypes[mt.ID])).use(this, mt.Count);
                else
                    ((GraphicMachineType)(MainWindow.machineTypes[mt.ID])).use(this, 0);
                ((GraphicMachineType)(MainWindow.machineTypes[mt.ID])).addConditionForUnlocked(mt.Task);
                // A type listed both in the menu and in the game is added twice; startGame() then
                // simply checks it twice.
                usedMT.Add((GraphicMachineType)(MainWindow.machineTypes[mt.ID]));
            }
            //Add machines in game (on fix position).
            foreach (ForGameInfo mt in actLevel.InGameMT)
            {
                if (!MainWindow.machineTypes.ContainsKey(mt.ID))
                {
                    hasAllMachines = false;
                    continue;
                }
                GraphicMachineType gmt = (GraphicMachineType)(MainWindow.machineTypes[mt.ID]);
                // Registers the type with a menu count of zero before placing the fixed machine,
                // so fixed machines add nothing to the menu.
                gmt.use(this, 0);
                gmt.addMachineToGame(mt.Position, mt.Task, mt.Locked, mt.ScaleX, mt.ScaleY);
                usedMT.Add((GraphicMachineType)(MainWindow.machineTypes[mt.ID]));
            }
            // Thrown after the game has started and the known machines are placed; the caller
            // needs stop() to undo that work.
            if (!hasAllMachines)
                throw new Exception("You do not have all required machines.");
        }
        /// <summary>
        /// Clears grid and game.
        /// Also, it disconnects machines from this game.
        /// </summary>
        public void stop()
        {
            // Clearing first means startGame() after stop() checks nothing and never reports a
            // lost game.
            usedMT.Clear();
            if (actLevel != null)
            {
                foreach (ForMenuInfo mt in actLevel.InMenuMT)
                {
                    if (MainWindow.machineTypes.ContainsKey(mt.ID))
                        ((GraphicMachineType)(MainWindow.machineTypes[mt.ID])).stopUsing();
                }
                foreach (ForGameInfo mt in actLevel.InGameMT)
                {
                    if (MainWindow.machineTypes.ContainsKey(mt.ID))
                        ((GraphicMachineType)(MainWindow.machineTypes[mt.ID])).stopUsing();
                }
            }
            if (game != null)
            {
                // Children are removed before game.stop() runs.
                game.Children.Clear();
                game.stop();
            }
            actLevel = null;
        }
        /// <summary>
        /// Checks if it is possible to win in this game.
        /// If not, game calls notPossibleToWinAnymore member funciton.
        /// </summary>
        public void startGame()
        {
            // Stops at the first type that can no longer win, so notPossibleToWinAnymore is called
            // at most once per check.
            foreach (GraphicMachineType uMT in usedMT)
            {
                if (!uMT.isPossibleToWin())
                {
                    game.notPossibleToWinAnymore();
                    break;
                }
            }
        }
    }
}
