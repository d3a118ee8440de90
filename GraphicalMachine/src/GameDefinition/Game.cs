/*
 * Runs one game round on a WPF canvas. start creates a Farseer physics world and subscribes to a
 * GameLoop. On each Update tick the world is stepped, three update passes run over the registered
 * GraphicMachines, and a countdown to a win begins once every machine reports its conditions
 * fulfilled. Machines enter and leave the list through registerMachine and unregisterMachine. save
 * snapshots them as GMInfo records, which load and reload use to rebuild machines through their
 * GraphicMachineType. Text notes gathered with addNote appear in a modal report window after a win
 * or a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows;
using GraphicalMachine;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using MachineDefinition;
using GeneralTools;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using GameDefinition;
using LevelDefinition;
using MachineBuilder;

namespace GameDefinition
{
    /// <summary>
    /// Trida hry.
    /// </summary>
    class Game : Canvas
    {
        #region members

        #region constants

        /// <summary>
        /// Pocet snimku, behem ktereho se musi, po sestrojeni kompletniho rozvrzeni, stroj 
        /// nachazet ve specifikovane pozici, aby mohla byt uloha zapoctena.
        /// </summary>
        private const int winCountDown = 100;

        #endregion

        #region attributes

        #region graphic and logic

        /// <summary>
        /// Loop whose Update event drives gameLoopOnUpdate; it is kept so the handler can be
        /// detached again.
        /// </summary>
        private GameLoop gameLoop;
        /// <summary>
        /// While true, every tick is ignored, so physics, machine updates and the win countdown all
        /// freeze. start resets it to false.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// Textova zprava, specifikujici cil aktualni uloy.
        /// </summary>
        private string description;

        /// <summary>
        /// Seznam umisteni vsech strojku ve hre.
        /// </summary>
        private List<GraphicMachine> machinesInGame;

        /// <summary>
        /// Instance farseerfhysics. Starost o logickou cast hry.
        /// </summary>
        protected World actworld;

        /// <summary>
        /// Gravitacni sila aplikovana na svet.
        /// </summary>
        protected Vector2 gravity;

        /// <summary>
        /// Set by start; when false, GraphicMachineType keeps the conditions of removed or
        /// picked-up machines for later placements.
        /// </summary>
        protected bool isEditable;

        /// <summary>
        /// Pocet tiknuti, ktery zbyva do zapocteni ulohy.
        /// </summary>
        private int ticksToWin;

        /// <summary>
        /// Priznak, ze se zrovna provadi vypocet fysikalni casti.
        /// </summary>
        private bool running;

        #endregion //graphic and logic

        
        #endregion //attributes

        #endregion //members



        #region properties


        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }

        public String Description
        {
            get { return description; }
            set { description = value; }
        }

        public List<GraphicMachine> MachinesInGame
        {
            get { return machinesInGame; }
        }

        public World ActWorld
        {
            get { return actworld; }
        }

        public Vector2 Gravity
        {
            get { return gravity; }
            // Also writes into ActWorld, so this may only be set after start has created the
            // world; before that ActWorld is null.
            set { gravity = value; ActWorld.Gravity = value; }
        }

        public bool IsEditable
        {
            get { return isEditable; }
        }

        public bool ShouldShowNotes
        {
            get { return shoudShowNotes; }
            set { shoudShowNotes = value; }
        }
        #endregion //properties


        #region events

        public delegate void WonEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Handlers go through the WPF routed-event system, and because WonEvent bubbles, ancestor
        /// elements can also listen for Won.
        /// </summary>
        public event WonEventHandler Won
        {
            add { this.AddHandler(WonEvent, value); }
            remove { this.RemoveHandler(WonEvent, value); }
        }
        public static RoutedEvent WonEvent = 
            EventManager.RegisterRoutedEvent("Won", RoutingStrategy.Bubble, 
                typeof(WonEventHandler), typeof(Game));

        #endregion

        #region methods

        
        /// <summary>
        /// Stops the countdown from starting on later ticks. A countdown already below winCountDown
        /// is not affected and still ends in a win. start and load set the flag back to true.
        /// </summary>
        public void notPossibleToWinAnymore()
        {
            isPossibleToWin = false;
        }

        #region constructor

        /// <summary>
        /// Konstruktor hry.
        /// </summary>
        public Game()
        {
            machinesInGame = new List<GraphicMachine>();

            // Setup is deferred until WPF loads the element; initialize then removes every child,
            // including any added before loading.
            this.Loaded += new RoutedEventHandler(onLoaded);
            // Keeps machine visuals that leave the canvas area from drawing over neighbouring
            // controls.
            this.ClipToBounds = true;

        }
        #endregion //constructor

        /// <summary>
        /// pri nactení elementu se spustí inicializace.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            initialize();
        }

        /// <summary>
        /// inicializace
        /// </summary>
        private void initialize()
        {
            this.Children.Clear();
        }

        /// <summary>
        /// metoda, která spouští hru. Vytvori novy fyzikalni svet a pripoji timer.
        /// </summary>
        public void start(Vector2 gravity,bool isEditable,GameLoop gameLoop)
        {
            // Every start discards notes and machines from a previous round, so machines must be
            // registered again afterwards.
            notes.Clear();
            machinesInGame.Clear();
            this.isEditable = isEditable;
            isPossibleToWin = true;
            
            this.ticksToWin = winCountDown;
            this.gravity= gravity ;

            // A fresh world is created on each start; gravity is also kept in its field so
            // resetGravity can restore it.
            this.actworld = new World(gravity);

        

     

            // Subscribing last means no tick reaches gameLoopOnUpdate before the world and fields
            // above are ready.
            setGameLoop(gameLoop);
            this.IsPaused = false;
        }

        private bool shoudShowNotes = true;
        private bool isPossibleToWin = true;
        /// <summary>
        /// Metoda, ktera ukonci hru a uvolni fyzikalni svet.
        /// </summary>
        public void stop()
        {
            
            description = "";
            notes.Clear();

            machinesInGame.Clear();

            // actworld ends up null, which makes any tick still arriving return without work.
            if (actworld != null)
                actworld.Clear();
            
            actworld = null;
            
            // Only unsubscribes; the gameLoop reference is kept and the loop itself is not stopped
            // here.
            unsetGameLoop();
        }

        /// <summary>
        /// Metoda, ktera pripoji timer k dane hre.
        /// </summary>
        /// <param name="gameLoop">Timer, ktery se asociuje s hrou</param>
        private void setGameLoop(GameLoop gameLoop)
        {
            // Detaching from the previous loop first keeps gameLoopOnUpdate from running twice per
            // frame when start is called again with the same or another loop.
            if (this.gameLoop != null)
                this.gameLoop.Update -= gameLoopOnUpdate;
            this.gameLoop = gameLoop;
            if (this.gameLoop != null)
                this.gameLoop.Update += gameLoopOnUpdate;
        }

        /// <summary>
        /// Metoda odebere timer hre.
        /// </summary>
        private void unsetGameLoop()
        {
            if (gameLoop != null)
                gameLoop.Update -= gameLoopOnUpdate;
        }

        #region actualize

        /// <summary>
        /// Obsluha udalosti, kdy timer vypocte novy snimek. Posune fyzikalni svet,
        /// aktualizuje jednotlive stroje a hlida splneni ulohy.
        /// </summary>
        /// <param name="span">Cas, ktery uplynul od posledniho snimku.</param>
        private void gameLoopOnUpdate(TimeSpan span)
        {
            // Ticks arriving while the canvas is hidden or paused are dropped, not queued; the
            // next step uses only its own span.
            if (!IsVisible)
                return;
            if (IsPaused)
                return;

            if (actworld != null)
            {
                // Guards against re-entry while a tick is still being processed. The flag is
                // cleared before the win check, so the early returns below never leave it set.
                if (running)
                    return;

                running = true;
                
                // A copy is iterated so that registering or unregistering machines during these
                // calls does not change the list being enumerated, which would make foreach throw
                // InvalidOperationException.
                List<GraphicMachine> workingCopyOfMachinesInGame = new List<GraphicMachine>(machinesInGame);
                // The step is the elapsed milliseconds divided by 500; for example, a 16 ms frame
                // advances the world by 0.032.
                this.actworld.Step(((float)span.TotalMilliseconds) / 500);
                // All machines finish one pass before the next begins: update, then logicalUpdate,
                // then logicBeforeUpdate with the frame span.
                foreach (GraphicMachine graphMach in workingCopyOfMachinesInGame)
                    graphMach.update();

                foreach (GraphicMachine graphMach in workingCopyOfMachinesInGame)
                    graphMach.logicalUpdate();
                foreach (GraphicMachine graphMach in workingCopyOfMachinesInGame)
                    graphMach.logicBeforeUpdate(span);
                
                //cekani na vyhru
                running = false;
                // At the full count the game is waiting. Every machine must pass
                // allConditionsFulfilled, and one failing machine ends the tick with the counter
                // untouched. When all pass, the counter drops to 99 and the else branch takes
                // over.
                if (ticksToWin == winCountDown)
                {
                    if (!isPossibleToWin)
                        return;
                    foreach (GraphicMachine graphMach in workingCopyOfMachinesInGame)
                        if (graphMach.allConditionsFulfilled() == false)
                        {
                            return;
                        }
                    ticksToWin--;
                }
                else
                {
                    // Once started, the countdown no longer rechecks conditions. From 99 it
                    // reaches 0 after 99 more ticks, and the win fires on the following tick, 101
                    // ticks after the conditions first held.
                    if (ticksToWin > 0)
                        ticksToWin--;
                    else
                    {
                        
                        // The loop is stopped before the modal notes window opens and before Won
                        // is raised.
                        gameLoop.Stop();

                        showNotes();

                        RoutedEventArgs newEventArgs = new RoutedEventArgs();
                        newEventArgs.RoutedEvent = Game.WonEvent;
                        RaiseEvent(newEventArgs);
                    }
                }
            }
        }

        #endregion //actualize

        #endregion //methods



        #region Notes

        public void clearNotes()
        {
            notes.Clear();
        }

        /// <summary>
        /// Report text per machine-type id; createNotesWindow looks each id up in
        /// MainWindow.machineTypes to get the name and picture shown.
        /// </summary>
        Dictionary<Guid, String> notes = new Dictionary<Guid, string>();

        public void addNote(Guid id, String note)
        {
            // A second note for the same id is appended after a line break; for example, notes a
            // then b become a, a newline, then b, all under one tree entry.
            if (notes.ContainsKey(id))
            {
                notes[id] += '\n' + note;
            }
            else
                notes.Add(id, note);
        }

        public void showNotes()
        {
            // Nothing is shown when notes are turned off or none exist. Otherwise ShowDialog
            // blocks until the window closes, and the notes are then discarded, so each note is
            // reported once.
            if ((ShouldShowNotes) && (notes.Count > 0))
            {
                Window notesWindow = createNotesWindow();
                notesWindow.ShowDialog();

                clearNotes();
                
                
            }
        }

        private Window createNotesWindow()
        {
            Window notesWindow = new Window();

            Grid con = new Grid();
            con.Background = Brushes.Cornsilk;

            TreeView tw = new TreeView();
            tw.Background = Brushes.Transparent;
            // The 40-pixel bottom margin leaves room for the ok button, which is 30 high with a
            // 5-pixel bottom margin.
            tw.Margin = new Thickness(5, 5, 5, 40);
            ScrollViewer.SetHorizontalScrollBarVisibility(tw, ScrollBarVisibility.Disabled);

            con.Children.Add(tw);

           
            foreach (Guid id in notes.Keys)
            {
                IGraphicMachineType machType = MainWindow.machineTypes[id];
                String machinename = machType.Name; 
                // A type without a name is listed under its id string instead.
                if ((machinename == null) || (machinename.Equals("")))
                    machinename = id.ToString();
                // create stackpanel
                StackPanel sp = new StackPanel();
                sp.VerticalAlignment = VerticalAlignment.Top;
                sp.HorizontalAlignment = HorizontalAlignment.Left;
                sp.Orientation = Orientation.Horizontal;
                sp.Background = Brushes.Transparent;

                FrameworkElement fe = machType.GraphicRepresentation as FrameworkElement;
                // When the type supplies no FrameworkElement, a packaged help icon 60 pixels high
                // is shown instead.
                if (fe == null)
                {
                    fe = new System.Windows.Controls.Image();
                    fe.Height = 60;
                    (fe as System.Windows.Controls.Image).Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Help-File-icon.png"));
                }
                fe.VerticalAlignment = VerticalAlignment.Center;
                fe.HorizontalAlignment = HorizontalAlignment.Center;
                fe.Margin = new Thickness(10, 10, 10, 10);

                // Taller pictures are scaled to 60 high, keeping the aspect ratio; for example,
                // 120 by 90 gives ratio 1.5 and becomes 80 by 60. Shorter ones keep their size.
                if (fe.Height > 60)
                {
                    double ratio = fe.Height / 60;
                    fe.Width /= ratio;
                    fe.Height /= ratio;
                }

                sp.Children.Add(fe);

                Label la = new Label();
                la.FontFamily = new System.Windows.Media.FontFamily("Buxton Sketch");
                la.FontSize = 20;
                la.VerticalAlignment = VerticalAlignment.Center;
                la.Margin = new Thickness(0, 0, 0, 0);
                la.Content = machinename;
                sp.Children.Add(la);

                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = sp;
                // The note text is the item's single child, visible when the entry is expanded.
                tvi.Items.Add(notes[id]);

                tw.Items.Add(tvi);
                
            }

            Button ok = new Button();
            ok.Content = "ok";
            ok.VerticalAlignment = VerticalAlignment.Bottom;
            ok.HorizontalAlignment = HorizontalAlignment.Left;
            ok.Width = 40;
            ok.Height = 30;
            ok.Margin = new Thickness(5, 0, 0, 5);
            // The window is stored in Tag so the shared closeWindow handler knows which window to
            // close.
            ok.Tag = notesWindow;
            ok.Click += closeWindow;
            con.Children.Add(ok);

            notesWindow.Title = "Level report";
            notesWindow.Content = con;
            notesWindow.Owner = Application.Current.MainWindow;
            notesWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            notesWindow.MinHeight = 150;
            notesWindow.Width = 500;
            notesWindow.Height = 400;

            return notesWindow;
        }

        private void closeWindow(object sender, RoutedEventArgs e)
        {
            // Expects the sender's Tag to hold a Window, as the ok button built in
            // createNotesWindow does.
            Window target = (sender as FrameworkElement).Tag as Window;
            target.Close();
        }
        #endregion //Notes

        /// <summary>
        /// Metoda uklizecka. Odstrani vsechny stroje z hry.
        /// </summary>
        public void clear()
        {
            
            // The count is fixed up front and index 0 is taken each time, so each moveToMenu call
            // must remove that machine from machinesInGame; otherwise the same machine would be
            // moved repeatedly.
            int initialCount = machinesInGame.Count;
            for (int i = 0; i < initialCount; i++)
            {
                machinesInGame[0].moveToMenu();
            }
        }

        public void resetGravity()
        {
            // Restores the gravity last given through start or Gravity if the world's value was
            // changed directly; needs the world to exist.
            if (actworld.Gravity != gravity)
                actworld.Gravity = gravity;
        }

        #region registerAndunregisterMachine
        /// <summary>
        /// Metoda pridavajici novy graficky stroj do hry , ktera si je skladuje
        /// do seznamu existujicich graf stroju.
        /// </summary>
        /// <param name="newGM">Novy graficky stroj.</param>
        public void registerMachine(GraphicMachine newGM)
        {
            // There is no duplicate check, so registering a machine twice makes it update twice
            // per tick.
            machinesInGame.Add(newGM);
        }

        /// <summary>
        /// Metpda, ktera odstrani stroj z hry, tzn. ze jej odstrani i ze seznam 
        /// existujicich strojku.
        /// </summary>
        /// <param name="machine">Stroj urceny keodstraneni.</param>
        public void unregisterMachine(GraphicMachine machine)
        {
            // Machines not in the list are ignored; List.Remove drops only the first occurrence.
            if (machinesInGame.Contains(machine))
                machinesInGame.Remove(machine);
        }

        public Boolean isRegistered(GraphicMachine machine)
        {
            return machinesInGame.Contains(machine);
        }
        #endregion //registerAndUnregisterMAchine
        #region Save & Load

        /// <summary>
        /// Snapshot from the last save. It stays empty until save runs, so a load before any save
        /// simply empties the game.
        /// </summary>
        List<GMInfo> roundDeposit = new List<GMInfo>();

        public void save()
        {
            roundDeposit.Clear();

            foreach (GraphicMachine gm in machinesInGame)
            {
                // secondPhaseStarted runs on each machine before its condition and position are
                // read into the record.
                gm.secondPhaseStarted();
                roundDeposit.Add(new GMInfo(gm.Parent, gm.getCondition(), gm.BodyPosition, gm.IsLocked, gm.ScaleX, gm.ScaleY));
            }
        }

        public void load()
        {
            // Resetting the countdown first stops a partly run countdown from carrying into the
            // restored round.
            this.ticksToWin = winCountDown;
            int initialCount = machinesInGame.Count;
            
            // Same index-0 pattern as clear: every machine is removed from the game, then clear
            // moves any still listed back to the menu.
            for (int i = 0; i < initialCount; i++)
            {
                machinesInGame[0].removeFromGame();
            }
            clear();
            foreach (GMInfo gmi in roundDeposit)
                gmi.Pattern.addMachineToGame(gmi.Position, gmi.MachineCondition, gmi.IsLocked, gmi.ScaleX, gmi.ScaleY);

            isPossibleToWin = true;
            showNotes();
        }

        public void reload(GraphicMachine machineToReload)
        {
            // State is captured into a GMInfo before removeFromGame runs. A new machine of the
            // same type is then built with the same condition, position, lock flag and scales.
            GMInfo gmi = new GMInfo(machineToReload.Parent, machineToReload.getCondition(), machineToReload.BodyPosition, machineToReload.IsLocked, machineToReload.ScaleX, machineToReload.ScaleY);
            machineToReload.removeFromGame();
            gmi.Pattern.addMachineToGame(gmi.Position, gmi.MachineCondition, gmi.IsLocked, gmi.ScaleX, gmi.ScaleY);
        }
        #endregion //SaveAndLoad
    }
}
