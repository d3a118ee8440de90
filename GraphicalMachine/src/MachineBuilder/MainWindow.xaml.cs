/*
 * Hosts the whole application in one window: a start menu, a level picker, the game screen, a
 * level editor, help and credits pages, and an overlay for the machine-type editor. At startup the
 * constructor loads abstract machines from plugin assemblies first, and then reads saved machine
 * types, which can only be built on top of those abstract machines. Both collections live in
 * static dictionaries that the editors and the level loaders read. The game and the level editor
 * share one game loop and follow the same cycle: save a snapshot, run the loop, then stop and
 * optionally restore the snapshot. Small modal dialogs are built in code, and closeWindow finds
 * and closes each one through a chain of Tag references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using MachineDefinition;
using WPFTools;
using EditorDefinition;
using LevelDefinition;
using GameDefinition;
using GeneralTools;
using GraphicalMachine;

namespace MachineBuilder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppEditorCommunicator
    {
        #region Variables

        /// <summary>
        /// Game machines directory
        /// </summary>
        public static readonly string machinesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MachineBuilder\\MT";

        /// <summary>
        /// Game levels directory
        /// </summary>
        public static readonly string levelDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MachineBuilder\\Levels";

        /// <summary>
        /// File where game setting are saved.
        /// </summary>
        private static readonly string settingFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MachineBuilder\\GameSetting";

        /// <summary>
        /// Loop for game and level editor game
        /// </summary>
        private GameLoop gameLoop = new GameLoop();

        /// <summary>
        /// Level selected to play in the game. The pair is selected item in level shower's first value is index in level shower items, the second is index
        /// in the corresponding TreeViewItem.
        /// </summary>
        private Pair<int, int> selectedLevel = new Pair<int, int>(0, 0);

        /// <summary>
        /// All available abstract machines according to their IDs
        /// </summary>
        internal static Dictionary<Guid, IAbstractMachine> allAbstractMachines = new Dictionary<Guid, IAbstractMachine>();

        /// <summary>
        /// All available machine types according to their IDs
        /// </summary>
        internal static Dictionary<Guid, IGraphicMachineType> machineTypes = new Dictionary<Guid, IGraphicMachineType>();

        /// <summary>
        /// Graphic editor used to edit machines types. Used to avoid multiple calls of the same editor
        /// </summary>
        private static IGraphicAbstractMachine graphicToEdit;

        /// <summary>
        /// Editor of the machine types
        /// </summary>
        private WPFEditorManager machinesEditor;

        /// <summary>
        /// Grid used at the top of the window where the machine types editor can be stored. Created here because of
        /// easier accessible manipulation.
        /// </summary>
        private Grid machinesEditorGrid = new Grid();
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            // This must run first, because every control named in the XAML (gameHead, game,
            // shouldShowErrors and the rest) is null until it has been called.
            InitializeComponent();
            // The editor saves machine types into the same folder that readMachineTypes scans, so
            // saved types are found again on the next start. CreateDirectory does nothing if the
            // folder already exists, and it also creates the parent MachineBuilder folder that the
            // settings file is written into.
            EditorManager.pathToSaveMachines = machinesDirectory;
            Directory.CreateDirectory(machinesDirectory);

            // The order matters: loadMachine looks up the abstract machine ID from each logic file
            // in allAbstractMachines. If types were read first, every lookup would throw, the
            // error would be swallowed, and machineTypes would stay empty.
            loadAbstractMachines();
            readMachineTypes();

            // The editor instance is fetched once here and reused every time startMachinesEditor
            // opens the overlay.
            machinesEditor = WPFEditorManager.getInstance();

            // Each head is paired with its work area and its machine list. The game and level
            // editor handlers then drive the areas only through gameHead and levelEditorHead.
            gameHead.set(game, machineMenu);
            levelEditorHead.set(levelEditorWorkArea, machinesList);
            // The two areas report a win to different handlers: the game opens a dialog with
            // follow-up choices, while the editor only confirms the win and restores its layout.
            game.Won += levelWon;
            levelEditorWorkArea.Won += levelEditorWon;

            // Defaults to showing notes. If the settings file is missing, unreadable or empty, the
            // exception is swallowed and this true value is kept.
            bool shouldShow = true;
            FileStream file = null;
            try
            {
                // FileMode.Open throws when the file does not exist yet, as on a first run. The
                // empty catch below turns that into the default.
                file = new FileStream(settingFile, FileMode.Open);
                BinaryReader reader = new BinaryReader(file);
                shouldShow = reader.ReadBoolean();
            }
            catch { }
            finally
            {
                // Closing the FileStream releases the file handle. The BinaryReader only wraps the
                // stream and is not closed on its own.
                if (file != null)
                {
                    file.Close();
                }
            }
            // The checkbox and both work areas get the same value so they start in agreement.
            // changeErrorMessagesDecision keeps them in step after that.
            shouldShowErrors.IsChecked = shouldShow;
            game.ShouldShowNotes = shouldShow;
            levelEditorWorkArea.ShouldShowNotes = shouldShow;
        }

        /// <summary>
        /// Rebuilds allAbstractMachines from the plugin folder. It creates one communicator shared
        /// by the graphic machine and every loaded machine, creates an instance of each concrete
        /// class that implements IAbstractMachine, keys it by its ID, and then initializes
        /// additional parts, which can remove machines that fail.
        /// </summary>
        private void loadAbstractMachines()
        {
            // A new dictionary replaces the old one instead of clearing it. Any code that still
            // holds the previous dictionary keeps seeing its old contents.
            allAbstractMachines = new Dictionary<Guid, IAbstractMachine>();

            // A single communicator instance is handed to graphicToEdit and to every machine
            // created below, so they all talk through the same object.
            IAppMachineCommunication comunicator = new AppMachineCommunication();



            // The static graphicToEdit is replaced on each call, and startMachinesEditor later
            // passes it to the machine-type editor.
            graphicToEdit = new GraphicAbstractMachine();
            graphicToEdit.setCommunicator(comunicator);

            

            //load all machines
            string libraryDirectory = Directory.GetCurrentDirectory() + "\\Libraries\\AbsMachines";
            // The path is built from the current working directory, not from the executable's
            // folder. If the folder is missing, no machines are loaded and the dictionary stays
            // empty.
            if (Directory.Exists(libraryDirectory))
            {
                string[] files = Directory.GetFiles(libraryDirectory, "*.dll");
                foreach (string s in files)
                {
                    // Skips the shared definitions assembly, which holds the interfaces rather
                    // than a machine. The test is an exact string comparison of the full path.
                    if (s != libraryDirectory + "\\MachineDefinition.dll")
                    {
                        // Any failure inside one DLL ends processing of that DLL without a
                        // message: loading, GetTypes, a constructor, or a duplicate ID. Machines
                        // already added from that DLL before the failure stay registered.
                        try
                        {
                            Assembly assembly = Assembly.LoadFile(s);
                            Type[] typesInAssembly = assembly.GetTypes();
                            foreach (Type currentType in typesInAssembly)
                            {
                                // GetInterface matches the interface by its simple name only.
                                // Abstract classes and non-class types are filtered out because
                                // they cannot be created.
                                if (currentType.IsClass && !currentType.IsAbstract && currentType.GetInterface("IAbstractMachine") != null)
                                {
                                    IAbstractMachine newMachine = (IAbstractMachine)assembly.CreateInstance(currentType.FullName);
                                    newMachine.setCommunicator(comunicator);
                                    // Dictionary.Add throws on a duplicate ID. The catch above
                                    // then drops the rest of this assembly, and the first machine
                                    // registered under that ID is kept.
                                    allAbstractMachines.Add(newMachine.ID, newMachine);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            // Runs after every assembly is loaded, so each machine's initialization can see the
            // complete set of machines.
            initAdditionalParts();
        }

        /// <summary>
        /// Initializes additional parts of all abstract machines. Machines whose initialization fails are removed.
        /// </summary>
        private void initAdditionalParts()
        {
            // Parts are cleared first so that a restarted pass (see the catch below) does not
            // stack a second set of parts on machines that had already been initialized.
            foreach (KeyValuePair<Guid, IAbstractMachine> machine in allAbstractMachines)
            {
                machine.Value.AdditionalParts.Clear();
            }

            // The loop walks a copy, because removing an entry from allAbstractMachines while
            // enumerating it would throw an InvalidOperationException.
            Dictionary<Guid, IAbstractMachine> machinesCopy = new Dictionary<Guid, IAbstractMachine>(allAbstractMachines);
            foreach (KeyValuePair<Guid, IAbstractMachine> machine in machinesCopy)
            {
                try
                {
                    machine.Value.initAdditionalParts();
                }
                catch
                {
                    // On failure the machine is removed and the whole pass starts again. Every
                    // remaining machine is cleared and initialized anew, and the return stops this
                    // loop over the stale copy. Example: with A, B and C where B throws, B is
                    // removed and the rerun clears and initializes A and C. Recursion depth grows
                    // by one for each failing machine.
                    allAbstractMachines.Remove(machine.Key);
                    initAdditionalParts();
                    return;
                }
            }
        }

        /// <summary>
        /// Scans exactly two levels, machinesDirectory\&lt;workplace&gt;\&lt;machine&gt;, and loads
        /// each machine folder. Files placed directly in machinesDirectory or in a workplace folder
        /// are not read.
        /// </summary>
        private void readMachineTypes()
        {
            // A fresh dictionary is created so types from an earlier read do not remain.
            machineTypes = new Dictionary<Guid, IGraphicMachineType>();

            if (Directory.Exists(machinesDirectory))
            {
                string[] workplaces = Directory.GetDirectories(machinesDirectory);
                foreach (string s in workplaces)
                {
                    string[] machines = Directory.GetDirectories(s);
                    foreach (string machine in machines)
                    {
                        loadMachine(machine);
                    }
                }
            }
        }

        /// <summary>
        /// For every .edit file that has a matching .logic file in the folder, this deserializes
        /// the logic, asks the referenced abstract machine to build the type, joins it to the
        /// graphic type, and registers it by ID. saveEditor also calls this method to refresh a
        /// single machine folder.
        /// </summary>
        private void loadMachine(string machine)
        {
            // Guards against a null path coming from saveEditor. A path that does not exist still
            // throws in GetFiles.
            if (machine == null)
            {
                return;
            }
            string[] editFiles = Directory.GetFiles(machine, "*.edit");
            foreach (string s in editFiles)
            {
                // Builds the logic file name from the edit file name, for example
                // ...\Pump\pump.edit becomes ...\Pump\pump.logic. Edit files without a partner
                // logic file are skipped.
                string logicFile = s.Replace(".edit", ".logic");
                if (File.Exists(logicFile))
                {
                    // The graphic half is constructed from the .edit file before the logic is
                    // read. If the steps below throw, this object is simply dropped.
                    GraphicMachineType machineType = new GraphicMachineType(s);

                    Stream stream = null;
                    // A custom binder controls which types the formatter resolves while it reads
                    // the logic file.
                    IFormatter formater = new BinaryFormatter { Binder = new MachineFileBinder() };

                    object toRead;
                    try
                    {
                        stream = new FileStream(logicFile, FileMode.Open);
                        toRead = formater.Deserialize(stream);

                        // If the stream does not hold a MachineLogicWrapper, the as-cast yields
                        // null and the member access throws. If the ID is not among the loaded
                        // abstract machines, the indexer throws KeyNotFoundException. Either way
                        // the catch skips this type.
                        machineType.join(allAbstractMachines[(toRead as MachineLogicWrapper).AbstrackMachineID].loadMT(toRead as MachineLogicWrapper));

                        // Replacing instead of calling Add lets a type saved again from the editor
                        // overwrite its earlier entry rather than throwing on the duplicate ID.
                        if (machineTypes.ContainsKey(machineType.getID()))
                        {
                            machineTypes.Remove(machineType.getID());
                        }
                        machineTypes.Add(machineType.getID(), machineType);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // The logic file is closed whether or not deserialization succeeded, so it
                        // is not left locked for the editor.
                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }
                }
            }
        }

        #endregion

        #region Menu

        /// <summary>
        /// Closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exitGame(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Show the level selection screen with all the levels that can be played.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showLevels(object sender, RoutedEventArgs e)
        {
            // Rebuilds the level tree from disk on every visit. Each subfolder of levelDirectory
            // becomes a collection node, and each of its .level files becomes a double-clickable
            // label.
            menuGrid.Visibility = Visibility.Hidden;
            levelSelection.Visibility = Visibility.Visible;

            // The tree is cleared so repeat visits do not duplicate entries. It also matters
            // because the index pairs stored in the label tags are counted from an empty tree.
            levelsShower.Items.Clear();

            if (Directory.Exists(levelDirectory))
            {
                List<string> collections = new List<string>(Directory.GetDirectories(levelDirectory));
                // Folders whose names both start with a digit are ordered by that leading number,
                // so "2 Ramps" comes before "10 Levers", which a plain string comparison would
                // reverse. "User Levels" sorts last, and all other names compare as whole strings.
                // The offset taken from name1 also works for name2 because all entries share the
                // same parent path.
                collections.Sort((name1, name2) =>
                    {
                        int lastPosition1 = name1.LastIndexOf('\\');
                        // Example: "...\Levels\1 Basics" against "...\Levels\10 Tricks" gives
                        // getNumber values 1 and 10, so Basics comes first.
                        if (char.IsNumber(name1[lastPosition1 + 1]) && char.IsNumber(name2[lastPosition1 + 1]))
                        {
                            int number1 = getNumber(name1, lastPosition1 + 1);
                            int number2 = getNumber(name2, lastPosition1 + 1);
                            return number1.CompareTo(number2);
                        }
                        else if (name1.Substring(lastPosition1 + 1).Equals("User Levels"))
                        {
                            return 1;
                        }
                        else if (name2.Substring(lastPosition1 + 1).Equals("User Levels"))
                        {
                            return -1;
                        }
                        else
                        {
                            // This is the culture-sensitive string comparison, applied to the full
                            // paths, which differ only in the folder name.
                            return name1.CompareTo(name2);//if there is no number
                        }
                    });
                foreach (string s in collections)
                {
                    // Each collection becomes one TreeViewItem. Its Header keeps the bare folder
                    // name, which loadGame later uses to rebuild the file path.
                    TreeViewItem sample = new TreeViewItem();

                    Label text = new Label();
                    text.Content = getNameOfDirectory(s);
                    text.FontFamily = new FontFamily("Buxton Sketch");
                    text.FontSize = 40;
                    text.VerticalAlignment = VerticalAlignment.Center;
                    text.Margin = new Thickness(0, 0, 0, 0);

                    // The header is created with the folder name as its value, separate from the
                    // label. That keeps the path data independent of how the header looks.
                    Header header = new Header((string)text.Content);

                    // The header image is optional; without collectionHeader.png only the label is
                    // shown.
                    if (File.Exists(s + "\\collectionHeader.png"))
                    {
                        Image headerImage = new Image();
                        BitmapImage newImage = new BitmapImage();

                        // With CacheOption.OnLoad the whole image is decoded during EndInit, so
                        // the stream can be closed in finally without losing the bitmap or keeping
                        // the file locked.
                        FileStream imageStreamSource = File.OpenRead(s + "\\collectionHeader.png");
                        try
                        {
                            newImage.BeginInit();
                            newImage.CacheOption = BitmapCacheOption.OnLoad;
                            newImage.StreamSource = imageStreamSource;
                            newImage.EndInit();
                        }
                        finally
                        {
                            imageStreamSource.Close();
                        }
                        headerImage.Source = newImage;
                        headerImage.Width = 70;

                        header.Orientation = Orientation.Horizontal;
                        header.Children.Add(headerImage);
                        header.Children.Add(text);
                        sample.Header = header;
                    }
                    else
                    {
                        header.Orientation = Orientation.Horizontal;
                        header.Children.Add(text);
                        sample.Header = header;
                    }

                    // The levels inside a collection use the same numeric-prefix ordering but have
                    // no "User Levels" rule.
                    List<string> collectionLevels = new List<string>(Directory.GetFiles(s, "*.level"));
                    collectionLevels.Sort((name1, name2) =>
                        {
                            int lastPosition1 = name1.LastIndexOf('\\');
                            if (char.IsNumber(name1[lastPosition1 + 1]) && char.IsNumber(name2[lastPosition1 + 1]))
                            {
                                int number1 = getNumber(name1, lastPosition1 + 1);
                                int number2 = getNumber(name2, lastPosition1 + 1);
                                return number1.CompareTo(number2);
                            }
                            else
                            {
                                return name1.CompareTo(name2);//if there is no number
                            }
                        });
                    foreach (string level in collectionLevels)
                    {
                        // Each label is tagged with a (collection index, level index) pair. Taken
                        // before the Add calls, levelsShower.Items.Count equals this collection's
                        // future index and sample.Items.Count equals this level's. Example: the
                        // third level of the second collection gets (1, 2).
                        Label leveText = new Label();
                        leveText.Content = getNameOfFile(level);
                        leveText.FontFamily = new FontFamily("Buxton Sketch");
                        leveText.FontSize = 20;
                        leveText.VerticalAlignment = VerticalAlignment.Center;
                        leveText.Margin = new Thickness(0, 0, 0, 0);

                        //mouse selection on level
                        leveText.Tag = new Pair<int, int>(levelsShower.Items.Count, sample.Items.Count);
                        leveText.MouseDoubleClick += playGame;

                        sample.Items.Add(leveText);
                    }

                    // The collection is added only after its levels, so the collection index
                    // recorded in its level tags matches the position it takes here.
                    levelsShower.Items.Add(sample);
                }

                
            }
        }

        /// <summary>
        /// Plays the selected game.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void playGame(object sender, MouseButtonEventArgs e)
        {
            // The level list is hidden before loading. If loading fails, loadGame shows it again
            // because it is passed as the fail screen.
            levelSelection.Visibility = Visibility.Hidden;
            gameUnderlaying.Visibility = Visibility.Visible;

            Label text = (Label)sender;
            // The double-clicked label carries its tree position in Tag, and that position becomes
            // the level that loadGame and nextLevel work from.
            selectedLevel = (Pair<int, int>)text.Tag;

            // Failure returns the player to the level list they came from.
            loadGame(this.levelSelection);
        }

        /// <summary>
        /// Loads the level choosen by selectedLevel into game area
        /// </summary>
        private void loadGame(Grid failScreen)
        {
            // Rebuilds the path from the tree as levelDirectory\<header value>\<label>.level.
            // Example: selectedLevel (0, 1) under "1 Basics" with label "2 Ramp" opens
            // ...\Levels\1 Basics\2 Ramp.level. This requires that the tree has not been rebuilt
            // since selectedLevel was set.
            TreeViewItem dir = (levelsShower.Items[selectedLevel.FirstValue] as TreeViewItem);
            Label file = (dir.Items[selectedLevel.SecondValue] as Label);

            string path = levelDirectory + "\\" + ((Header)dir.Header).HeaderValue + "\\" + file.Content + ".level";
            LevelDefinition.LevelIO level = null;
            Stream stream = null;
            // Unlike loadMachine, this formatter uses no custom binder.
            IFormatter formater = new BinaryFormatter();

            try
            {
                stream = new FileStream(path, FileMode.Open);
                // If the file holds some other type, the as-cast gives null and the next steps
                // throw, which the catch reports to the user.
                level = formater.Deserialize(stream) as LevelDefinition.LevelIO;

                // Any running level is stopped before the new one starts, so the two never share
                // the game loop.
                gameHead.stop();
                // The deserialized LevelIO is turned into a playable level before it is handed to
                // the head together with the shared loop.
                gameHead.start(LevelDefinition.LevelsForGameManager.load(level), gameLoop);
                game.Description = level.Description;

                // The task is shown in a modal box before the player can act.
                System.Windows.MessageBox.Show("Your task: " + game.Description, "Task");
            }
            catch (Exception ec)
            {
                // On any failure the chosen fail screen is shown again and the game area is hidden
                // and stopped, so the user is not left on an empty game screen.
                failScreen.Visibility = Visibility.Visible;
                gameUnderlaying.Visibility = Visibility.Hidden;
                gameHead.stop();
                System.Windows.MessageBox.Show(ec.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling further. The loop is stopped without
        /// restoring the snapshot, because the level is being left anyway.
        /// </summary>
        private void goToMenuFromGame(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            menuGrid.Visibility = Visibility.Visible;
            gameUnderlaying.Visibility = Visibility.Hidden;
            if (gameLoop.IsRunning)
            {
                stopGame(false);
            }
            gameHead.stop();
        }

        /// <summary>
        /// Returns from the level list to the menu. The tree is kept and rebuilt on the next
        /// showLevels.
        /// </summary>
        private void goToMenuFromImageSelection(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            menuGrid.Visibility = Visibility.Visible;
            levelSelection.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The button's Tag is the win dialog, so the dialog is closed first; then the game is left
        /// the same way as from the game screen.
        /// </summary>
        private void goToMenuFromWin(object sender, RoutedEventArgs e)
        {
            closeWindow(sender, e);
            goToMenuFromGame(sender, e);
        }

        /// <summary>
        /// Starts a simulation run. The snapshot is taken with game.save before the loop starts, so
        /// stopGame(true) can put every machine back where the player placed it.
        /// </summary>
        private void startGame(object sender, RoutedEventArgs e)
        {
            start.Visibility = Visibility.Hidden;
            stop.Visibility = Visibility.Visible;
            blocker.Visibility = Visibility.Visible;
            // The blocker covers the game area while it runs and stops the run on any mouse press.
            // The handler is detached again in stopGame(bool).
            blocker.MouseDown += stopGame;

            gameHead.startGame();
            game.save();
            gameLoop.Start();
        }

        /// <summary>
        /// Stopping from the UI always restores the placement snapshot taken in startGame.
        /// </summary>
        private void stopGame(object sender, RoutedEventArgs e)
        {
            stopGame(true);
        }

        /// <summary>
        /// Used in three ways: with true it restores the snapshot taken in startGame; with false,
        /// after a win or when leaving the screen, it keeps the current state.
        /// </summary>
        private void stopGame(bool shouldInitialize)
        {
            start.Visibility = Visibility.Visible;
            stop.Visibility = Visibility.Hidden;
            blocker.Visibility = Visibility.Hidden;
            // Detaching prevents handlers from piling up over repeated runs. Removing a handler
            // that is not attached does nothing.
            blocker.MouseDown -= stopGame;
            gameLoop.Stop();
            if (shouldInitialize)
            {
                game.load();
            }
        }

        /// <summary>
        /// Stops the run without restoring, then shows a modal dialog with three choices. Each
        /// button is tagged with the dialog so its handler can close it through closeWindow.
        /// ShowDialog blocks here until the dialog closes.
        /// </summary>
        private void levelWon(object sender, RoutedEventArgs e)
        {
            stopGame(false);
            Window winScreen = new Window();
            Grid wingGrid = new Grid();
            wingGrid.Background = Brushes.Cornsilk;

            Label text = new Label();
            text.Content = "Congratulations, you won the game!";
            text.VerticalAlignment = VerticalAlignment.Top;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.Margin = new Thickness(0, 5, 0, 0);
            wingGrid.Children.Add(text);

            System.Windows.Controls.Button playAgain = new System.Windows.Controls.Button();
            playAgain.Content = "Play again";
            playAgain.VerticalAlignment = VerticalAlignment.Bottom;
            playAgain.HorizontalAlignment = HorizontalAlignment.Left;
            playAgain.Width = 80;
            playAgain.Height = 30;
            playAgain.Margin = new Thickness(5, 0, 0, 5);
            // The dialog reference in Tag is what closeWindow uses to close this window.
            playAgain.Tag = winScreen;
            playAgain.Click += this.playAgain;
            wingGrid.Children.Add(playAgain);

            System.Windows.Controls.Button nextLevel = new System.Windows.Controls.Button();
            nextLevel.Content = "Next level";
            nextLevel.VerticalAlignment = VerticalAlignment.Bottom;
            nextLevel.HorizontalAlignment = HorizontalAlignment.Left;
            nextLevel.Width = 80;
            nextLevel.Height = 30;
            // With a width of 80 each, left margins of 5, 90 and 175 place the three buttons in a
            // row with 5-pixel gaps.
            nextLevel.Margin = new Thickness(90, 0, 0, 5);
            nextLevel.Tag = winScreen;
            nextLevel.Click += this.nextLevel;
            wingGrid.Children.Add(nextLevel);

            System.Windows.Controls.Button exit = new System.Windows.Controls.Button();
            exit.Content = "Back to menu";
            exit.VerticalAlignment = VerticalAlignment.Bottom;
            exit.HorizontalAlignment = HorizontalAlignment.Left;
            exit.Width = 80;
            exit.Height = 30;
            exit.Margin = new Thickness(175, 0, 0, 5);
            exit.Tag = winScreen;
            exit.Click += this.goToMenuFromWin;
            wingGrid.Children.Add(exit);

            winScreen.Content = wingGrid;
            winScreen.Owner = this;
            winScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            winScreen.ResizeMode = ResizeMode.NoResize;
            winScreen.Width = 266;
            winScreen.Height = 100;

            winScreen.ShowDialog();
        }

        /// <summary>
        /// Restarts the same Level object that the head is playing, without reading the file again,
        /// and shows the same description.
        /// </summary>
        private void playAgain(object sender, RoutedEventArgs e)
        {
            closeWindow(sender, e);

            LevelDefinition.Level actualLevel = gameHead.ActualLevel;
            gameHead.stop();
            gameHead.start(actualLevel, gameLoop);
            game.Description = actualLevel.Description;
        }

        /// <summary>
        /// Moves selectedLevel one level forward, wrapping to the first level of the next
        /// collection. Example with three collections where the last is "User Levels": finishing
        /// the last level of collection 1 gives (2, 0) and shows the whole-game message; finishing
        /// inside collection 2 loads the next level; finishing the last user level gives (3, 0) and
        /// shows the no-more-levels message.
        /// </summary>
        private void nextLevel(object sender, RoutedEventArgs e)
        {
            closeWindow(sender, e);
            int firstVal = selectedLevel.FirstValue;
            int secondVal = selectedLevel.SecondValue + 1;

            // firstVal still points at the current collection here, so the index is valid; the
            // increment happens only after the size check.
            TreeViewItem dir = levelsShower.Items[firstVal] as TreeViewItem;
            if (secondVal >= dir.Items.Count)
            {
                secondVal = 0;
                firstVal++;
            }
            selectedLevel.FirstValue = firstVal;
            selectedLevel.SecondValue = secondVal;
            // Plays the next level if it lies before the last collection, or inside the last
            // collection past its first level. Stepping exactly onto (last, 0) means the previous
            // collection was finished, and that falls to the final else branch.
            if (firstVal < levelsShower.Items.Count - 1 || (firstVal == levelsShower.Items.Count - 1 && secondVal > 0))
            {
                gameHead.stop();
                // If the next level fails to load, the player is sent to the main menu instead of
                // the level list.
                loadGame(this.menuGrid);
            }
            else if (firstVal > levelsShower.Items.Count - 1)
            {
                goToMenuFromGame(sender, e);
                System.Windows.MessageBox.Show("No more user levels available. Make some more ;-)");
            }
            else
            {
                goToMenuFromGame(sender, e);
                System.Windows.MessageBox.Show("Congratulations! You win the whole game. \n What about to make your own levels now?");
            }
        }

        /// <summary>
        /// Reuses the machine editor's overlay grid as a full-window help page. The grid is added
        /// to basic only once, raised above the other screens, filled with an icon, scrolling text
        /// and a back icon, and hidden again by closeEditor.
        /// </summary>
        private void showInstruction(object sender, RoutedEventArgs e)
        {
            machinesEditorGrid.Children.Clear();
            machinesEditorGrid.Visibility = Visibility.Visible;
            machinesEditorGrid.Background = Brushes.PapayaWhip;
            // A UI element can have only one parent, so adding the grid to basic a second time
            // would throw; the Contains check prevents that.
            if (!basic.Children.Contains(machinesEditorGrid))
            {
                basic.Children.Add(machinesEditorGrid);
            }
            // A z-index of 40 puts the overlay above the menu and the other screens that share the
            // basic panel.
            Panel.SetZIndex(machinesEditorGrid, 40);

            menuGrid.Visibility = Visibility.Hidden;

            ScrollViewer container = new ScrollViewer();
            container.Margin = new Thickness(10, 70, 10, 50);
            container.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            container.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;


            TextBox visual = new TextBox();
            visual.Text = "Select the Play option on the home screen. Now you can see different packages,"
                            + " each can contain multiple levels. You can open the package by double clicking its name"
                            + " or by clicking on the triangle next to the name. Then you can see all level of that package and by double-clicking it you start the level. "
                            + "\n\n"
                            + "First of all you can see the task for that level. Read it carefully, you will have to fulfil its requirements. "
                            + "Usually there are some machines already placed in the world and some are in the panel on the left side. "
                            + "Try to place the machines from the panel to the world to meet the given task. You can place them anywhere, "
                            + "flip them horizontally or vertically, but the machines cannot overlap. "
                            + "You even don't have to use all of the machines, it can be a trap from the creator. "
                            + "\n\n"
                            + "When you succeed in completing the level, you can choose to try it again and place object differently or you can move to "
                            + "the next level.";
            visual.TextWrapping = System.Windows.TextWrapping.Wrap;
            visual.FontSize = 20;
            container.Content = visual;

            Image icon = new Image();
            icon.Margin = new Thickness(10);
            icon.Height = 70;
            icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            icon.Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/FAQ-icon.png"));

            Image backIcon = new Image();
            backIcon.Margin = new Thickness(40, 0, 0, -25);
            backIcon.MouseDown += goBackFromHowTo;
            backIcon.Height = 60;
            backIcon.Width = 30;
            backIcon.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            backIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            backIcon.Stretch = System.Windows.Media.Stretch.Fill;
            // Rotates the image 90 degrees clockwise around (15, 15), the horizontal middle of its
            // 30-pixel width.
            backIcon.RenderTransform = new RotateTransform(90, 15, 15);
            backIcon.Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Stock-Index-Down-icon.png"));

            // The overlay is emptied again just before the new children are added, so only these
            // three elements remain on it.
            machinesEditorGrid.Children.Clear();

            machinesEditorGrid.Children.Add(icon);
            machinesEditorGrid.Children.Add(container);
            machinesEditorGrid.Children.Add(backIcon);
        }

        /// <summary>
        /// Shared by the instruction and credits pages. closeEditor hides the overlay and shows the
        /// menu again.
        /// </summary>
        private void goBackFromHowTo(object sender, MouseButtonEventArgs e)
        {
            closeEditor();
        }

        private void showCredits(object sender, RoutedEventArgs e)
        {
            // Same overlay routine as showInstruction, with different text and icon. Its back icon
            // also uses goBackFromHowTo.
            machinesEditorGrid.Children.Clear();
            machinesEditorGrid.Visibility = Visibility.Visible;
            machinesEditorGrid.Background = Brushes.PapayaWhip;
            if (!basic.Children.Contains(machinesEditorGrid))
            {
                basic.Children.Add(machinesEditorGrid);
            }
            Panel.SetZIndex(machinesEditorGrid, 40);


            menuGrid.Visibility = Visibility.Hidden;

            ScrollViewer container = new ScrollViewer();
            container.Margin = new Thickness(10, 70, 10, 50);
            container.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            container.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            TextBox visual = new TextBox();
            visual.Text = "In this application are used many icons. All of them was downoaded from http://www.iconarchive.com/. "
                            + "I would like to thatks their artists: \n\n1. Custom Icon Design \n2. DaPino \n3. Mark Ellison \n4. pixelwren \n5. Double-J Design "
                            + "\n6. Hana Moriyama \n7. greyfold \n8. IconMoon \n9.  Icojam \n10. Artua.com \n11. Iconshock /12. Bad Blood \n"
                            + "13. Fatcow Web Hosting - http://www.fatcow.com/free-icons \n14. Tallowin \n15. Brinko \n16. VisualPharm -  http://www.visualpharm.com "
                            + "\n17. Graphic Rating \n18. Noel T. Varga \n19. Graphic Rating  \n20. Tomas Kral \n21. Quillon ";
            visual.TextWrapping = System.Windows.TextWrapping.Wrap;
            visual.FontSize = 20;
            container.Content = visual;

            Image icon = new Image();
            icon.Margin = new Thickness(2);
            icon.Height = 70;
            icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            icon.Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Thumb-up-icon.png"));

            Image backIcon = new Image();
            backIcon.Margin = new Thickness(30, 0, 0, -25);
            backIcon.MouseDown += goBackFromHowTo;
            backIcon.Height = 60;
            backIcon.Width = 30;
            backIcon.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            backIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            backIcon.Stretch = System.Windows.Media.Stretch.Fill;
            backIcon.RenderTransform = new RotateTransform(90, 15, 15);
            backIcon.Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Stock-Index-Down-icon.png"));

            machinesEditorGrid.Children.Clear();

            machinesEditorGrid.Children.Add(icon);
            machinesEditorGrid.Children.Add(container);
            machinesEditorGrid.Children.Add(backIcon);
        }

        private void showLevelDescription(object sender, RoutedEventArgs e)
        {
            // Shows the description that loadGame or playAgain stored for the current level.
            System.Windows.MessageBox.Show(game.Description, "Your taks:", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        #endregion

        #region Level editor

        private void startLevelEditor(object sender, RoutedEventArgs e)
        {
            // Opens the editor with a level that offers every loaded machine type ID. Types saved
            // later through saveEditor appear only when the editor is started again.
            menuGrid.Visibility = Visibility.Hidden;
            levelEditorUnderlying.Visibility = Visibility.Visible;

            levelEditorHead.start(LevelDefinition.LevelsForEditorManager.load(machineTypes.Keys.ToArray()), gameLoop);
        }

        /// <summary>
        /// A test run in the editor, built like startGame. Here the handler is detached before it
        /// is attached, so exactly one copy is attached even if an earlier run left it on.
        /// </summary>
        private void tryLevel(object sender, RoutedEventArgs e)
        {
            startLE.Visibility = Visibility.Hidden;
            stopLE.Visibility = Visibility.Visible;
            blockerLE.Visibility = Visibility.Visible;
            blockerLE.MouseDown -= stopLEGame;
            blockerLE.MouseDown += stopLEGame;

            levelEditorHead.startGame();
            // The layout is snapshotted before the loop starts, so stopLEGame(true) can restore it
            // after the test.
            levelEditorWorkArea.save();
            gameLoop.Start();
        }

        /// <summary>
        /// Leaving keeps the current state, then stops the editor head. The flag only matters when
        /// a test run is active.
        /// </summary>
        private void goToMenuFromLevelEditor(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            menuGrid.Visibility = Visibility.Visible;
            levelEditorUnderlying.Visibility = Visibility.Hidden;
            if (gameLoop.IsRunning)
            {
                stopLEGame(false);
            }
            levelEditorHead.stop();

        }

        /// <summary>
        /// Detaches itself before the bool overload, which detaches again; the second removal does
        /// nothing.
        /// </summary>
        private void stopLEGame(object sender, RoutedEventArgs e)
        {
            blockerLE.MouseDown -= stopLEGame;
            stopLEGame(true);
        }

        /// <summary>
        /// With true the editor layout is restored from the snapshot taken in tryLevel; with false
        /// the current state is kept.
        /// </summary>
        private void stopLEGame(bool shouldInitialize)
        {
            startLE.Visibility = Visibility.Visible;
            stopLE.Visibility = Visibility.Hidden;
            blockerLE.Visibility = Visibility.Hidden;
            blockerLE.MouseDown -= stopLEGame;
            gameLoop.Stop();
            if (shouldInitialize)
            {
                levelEditorWorkArea.load();
            }
        }

        /// <summary>
        /// The message box blocks until dismissed. The layout is then restored so the author can
        /// keep editing from the state before the test.
        /// </summary>
        private void levelEditorWon(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Win");
            stopLEGame(true);
        }

        /// <summary>
        /// Delegates to the work area; whether this also resets description or gravity depends on
        /// clear.
        /// </summary>
        private void clearLevel(object sender, RoutedEventArgs e)
        {
            levelEditorWorkArea.clear();
        }

        /// <summary>
        /// Enables the extra settings panel and gives it a height of 100, swaps the more and less
        /// toggles, and sets the menu height to 302. hideLEOption sets the paired values back, so
        /// the two methods must be changed together.
        /// </summary>
        private void showLEOption(object sender, RoutedEventArgs e)
        {
            moreSettings.IsEnabled = true;
            moreSettings.Height = 100;
            lessLEOption.Visibility = Visibility.Visible;
            moreLEOption.Visibility = Visibility.Hidden;
            menuLE.Height = 302;
        }

        private void hideLEOption(object sender, RoutedEventArgs e)
        {
            moreSettings.IsEnabled = false;
            moreSettings.Height = 1;
            lessLEOption.Visibility = Visibility.Hidden;
            moreLEOption.Visibility = Visibility.Visible;
            menuLE.Height = 403;
        }

        /// <summary>
        /// Starts writing of the level name to save file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void startSavingLevel(object sender, RoutedEventArgs e)
        {
            // Asks for a level name in a modal dialog. The ok button's Tag is the TextBox and the
            // TextBox's Tag is the window, so saveLevel can read the name and then close the
            // dialog through closeWindow(name).
            Window winScreen = new Window();
            Grid wingGrid = new Grid();
            wingGrid.Background = Brushes.Cornsilk;

            Label text = new Label();
            text.Content = "Level name:";
            text.VerticalAlignment = VerticalAlignment.Top;
            text.Margin = new Thickness(2, 0, 0, 0);
            wingGrid.Children.Add(text);

            TextBox inputBox = new TextBox();
            inputBox.TextWrapping = TextWrapping.Wrap;
            inputBox.Height = 50;
            inputBox.Text = "";
            inputBox.Margin = new Thickness(75, 2, 2, 40);
            inputBox.Tag = winScreen;
            wingGrid.Children.Add(inputBox);

            System.Windows.Controls.Button ok = new System.Windows.Controls.Button();
            ok.Content = "ok";
            ok.VerticalAlignment = VerticalAlignment.Bottom;
            ok.HorizontalAlignment = HorizontalAlignment.Left;
            ok.Width = 40;
            ok.Height = 30;
            ok.Margin = new Thickness(5, 0, 0, 5);
            ok.Tag = inputBox;
            ok.Click += this.saveLevel;
            wingGrid.Children.Add(ok);

            System.Windows.Controls.Button cancel = new System.Windows.Controls.Button();
            cancel.Content = "cancel";
            cancel.VerticalAlignment = VerticalAlignment.Bottom;
            cancel.HorizontalAlignment = HorizontalAlignment.Left;
            cancel.Width = 40;
            cancel.Height = 30;
            cancel.Margin = new Thickness(50, 0, 0, 5);
            cancel.Tag = winScreen;
            cancel.Click += this.closeWindow;
            wingGrid.Children.Add(cancel);

            winScreen.Content = wingGrid;
            winScreen.Owner = this;
            winScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            winScreen.ResizeMode = ResizeMode.NoResize;
            winScreen.Width = 200;
            winScreen.Height = 90;

            winScreen.ShowDialog();
        }

        /// <summary>
        /// Confirms write of the level name and save all the level's data to a file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveLevel(object sender, RoutedEventArgs e)
        {
            //save a level

            TextBox name = (sender as System.Windows.Controls.Button).Tag as TextBox;
            // Surrounding whitespace is trimmed, and an empty result is rejected while the dialog
            // stays open for another try.
            string text = name.Text.Trim();
            if (text.Equals(""))
            {
                System.Windows.MessageBox.Show("Level name cannot be empty and must contain at least one non white space character.");
                return;
            }

            // Levels are always saved into the "User Levels" collection, which showLevels sorts
            // last.
            if (!Directory.Exists(levelDirectory + "\\User Levels"))
            {
                Directory.CreateDirectory(levelDirectory + "\\User Levels");
            }

            // The trimmed text is used as the file name as entered. Answering No leaves the dialog
            // open so another name can be typed.
            if (File.Exists(levelDirectory + "\\User Levels" + "\\" + text + ".level"))
            {
                MessageBoxResult answer = System.Windows.MessageBox.Show("Level name " + text + " already exists. Do you want to overwrite it?", "Confirm level overwriteing", MessageBoxButton.YesNo);
                if (!answer.Equals(MessageBoxResult.Yes))
                {
                    return;
                }
            }

            // The TextBox's Tag is the dialog window, so passing it to closeWindow closes the
            // dialog.
            closeWindow(name, e);

            LevelDefinition.LevelIO levelToSave = new LevelDefinition.LevelIO();
            levelToSave.Description = levelEditorWorkArea.Description;
            // Converts the world's float gravity vector into a double-based Point for saving.
            levelToSave.Gravity = new System.Windows.Point((double)levelEditorWorkArea.ActWorld.Gravity.X, (double)levelEditorWorkArea.ActWorld.Gravity.Y);

            // - MT ID, condition machines should meet, machine's position, machine's scales, whether the machine is locked
            LevelDefinition.ForGameInfo[] machinesInInitLevel = new LevelDefinition.ForGameInfo[levelEditorWorkArea.MachinesInGame.Count];
            // One record per machine in the work area, in the order of MachinesInGame: type ID,
            // condition, position, scales and lock state.
            for (int i = 0; i < levelEditorWorkArea.MachinesInGame.Count; i++)
            {
                System.Windows.Point position = levelEditorWorkArea.MachinesInGame[i].BodyPosition;
                // The condition is copied so the saved level does not share a condition object
                // with the live machine in the editor.
                machinesInInitLevel[i] = new LevelDefinition.ForGameInfo(levelEditorWorkArea.MachinesInGame[i].Parent.getID(),
                                                                          levelEditorWorkArea.MachinesInGame[i].getCondition().copy(),
                                                                          position,
                                                                          levelEditorWorkArea.MachinesInGame[i].ScaleX,
                                                                          levelEditorWorkArea.MachinesInGame[i].ScaleY,
                                                                          levelEditorWorkArea.MachinesInGame[i].IsLocked);
            }
            levelToSave.AllMachinesInLevel = machinesInInitLevel;
            //save
            Stream stream = null;
            IFormatter formater = new BinaryFormatter();
            try
            {
                // FileMode.Create truncates an existing file, which matches the overwrite
                // confirmation above.
                stream = new FileStream(levelDirectory + "\\User Levels" + "\\" + text + ".level", FileMode.Create);
                formater.Serialize(stream, levelToSave);
            }
            catch (Exception ec)
            {
                // The dialog is already closed at this point, so a failed save is only reported
                // and the name must be entered again.
                System.Windows.MessageBox.Show("Level " + text + " could not be saved. " + ec.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Starts writing of the level name to load from.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void startLoadingLevel(object sender, RoutedEventArgs e)
        {
            // Lists the "User Levels" folder only, showing names without folder or extension. The
            // ok button is tagged with the ListBox and the ListBox with the window.
            Window winScreen = new Window();
            Grid wingGrid = new Grid();

            wingGrid.Background = Brushes.Cornsilk;

            Label text = new Label();
            text.Content = "Select Level:";
            text.VerticalAlignment = VerticalAlignment.Top;
            text.Margin = new Thickness(2, 0, 0, 0);
            wingGrid.Children.Add(text);

            ListBox inputBox = new ListBox();
            inputBox.Margin = new Thickness(20, 25, 10, 40);
            inputBox.Tag = winScreen;
            wingGrid.Children.Add(inputBox);

            if (Directory.Exists(levelDirectory + "\\User Levels"))
            {
                string[] files = Directory.GetFiles(levelDirectory + "\\User Levels", "*.level");
                foreach (string s in files)
                {
                    // getNameOfFile strips the folder and the extension, for example ...\User
                    // Levels\ramp.level becomes "ramp"; loadLevel adds them back.
                    inputBox.Items.Add(getNameOfFile(s));
                }
            }

            System.Windows.Controls.Button ok = new System.Windows.Controls.Button();
            ok.Content = "ok";
            ok.VerticalAlignment = VerticalAlignment.Bottom;
            ok.HorizontalAlignment = HorizontalAlignment.Left;
            ok.Width = 40;
            ok.Height = 30;
            ok.Margin = new Thickness(5, 0, 0, 5);
            ok.Tag = inputBox;
            ok.Click += this.loadLevel;
            wingGrid.Children.Add(ok);

            System.Windows.Controls.Button cancel = new System.Windows.Controls.Button();
            cancel.Content = "cancel";
            cancel.VerticalAlignment = VerticalAlignment.Bottom;
            cancel.HorizontalAlignment = HorizontalAlignment.Left;
            cancel.Width = 40;
            cancel.Height = 30;
            cancel.Margin = new Thickness(50, 0, 0, 5);
            cancel.Tag = winScreen;
            cancel.Click += this.closeWindow;
            wingGrid.Children.Add(cancel);

            winScreen.Content = wingGrid;
            winScreen.Owner = this;
            winScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            winScreen.ResizeMode = ResizeMode.NoResize;
            winScreen.Width = 220;
            winScreen.Height = 250;

            winScreen.ShowDialog();
        }

        private void loadLevel(object sender, RoutedEventArgs e)
        {
            ListBox nameBox = ((sender) as System.Windows.Controls.Button).Tag as ListBox;
            // Without a selection nothing happens and the dialog stays open.
            if (nameBox.SelectedItem == null)
            {
                return;
            }

            closeWindow(nameBox, e);

            //load a level
            string path = levelDirectory + "\\User Levels\\" + nameBox.SelectedItem + ".level";
            // The path is rebuilt from the selected name, mirroring the file name that saveLevel
            // wrote.
            LevelDefinition.LevelIO level = null;
            Stream stream = null;
            IFormatter formater = new BinaryFormatter();
            try
            {
                stream = new FileStream(path, FileMode.Open);
                level = formater.Deserialize(stream) as LevelDefinition.LevelIO;
                // The previous editor level is stopped before the loaded one starts with all known
                // type IDs and the saved placements.
                levelEditorHead.stop();
                levelEditorHead.start(LevelsForEditorManager.load(machineTypes.Keys.ToArray(), level), gameLoop);

                levelEditorWorkArea.Description = level.Description;
            }
            catch (Exception ec)
            {
                // The error is only reported; the dialog is already closed, and the editor keeps
                // its previous level if the failure happened before stop.
                System.Windows.MessageBox.Show("Level " + nameBox.SelectedItem + " could not be loaded. " + ec.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Start showing the level editor instruciones
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showLEHelp(object sender, RoutedEventArgs e)
        {
            // Uses the same overlay as the menu help, but hides the level editor instead of the
            // menu. Its back icon therefore returns to the editor through goBackFromEditorHelp,
            // not to the menu.
            machinesEditorGrid.Children.Clear();
            machinesEditorGrid.Visibility = Visibility.Visible;
            machinesEditorGrid.Background = Brushes.PapayaWhip;
            if (!basic.Children.Contains(machinesEditorGrid))
            {
                basic.Children.Add(machinesEditorGrid);
            }
            Panel.SetZIndex(machinesEditorGrid, 40);

            levelEditorUnderlying.Visibility = Visibility.Hidden;

            ScrollViewer container = new ScrollViewer();
            container.Margin = new Thickness(10, 70, 10, 50);
            container.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            container.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            TextBox visual = new TextBox();
            visual.Text = " There is a panel on the left side of editor with machines you can use, tools for loading, saving, playing, erasing and editing levels. "
    + "On the bottom you can access the home screen, help and level description. In the middle and on the right side the world. " +
    "\n\n" +
    "You can place machines in the world by dragging them from the panel and dropping them in the right area. When placed in the world, machines can add conditions for winning the level. " +
    "When you right-click on a machine, you can view its description, flip it horizontally or vertically, delete it, lock in place or set its condition. " +
    "Locking a machine is used for level initiation. Unlocked machines will be in left panel and player may freely add them in the world, flip or reposition them. " +
    "However, locked machines cannot be changed by the player. The difference between lock and static machine is that locked machine can be static or fall or fly, but player cannot move it. " +
    "Static machine can be in the world or in the panel (moveable), but when the game starts it sits firmly on one spot." +
    "\n\n" +
    "Machines can have some conditions set. If player wants to win the level, all conditions must be fulfilled. For example cat must eat both the fish and the mouse. " +
    "Every level has a description, which player can see as his task. It can be changed at the bottom. It is recommendable to inform future player as much as possible, because he cannot see machines' conditions." +
    "\n\n" +
    "Every level has also gravity, which can be modified through the Earth button. With lower numbers both light and medium heavy objects can fly. With higher values every object falls. " +
    "That behaviour can be reversed by setting negative values as the world's gravity. Levels are saved into \"User Levels\" package, loading works only with this folder." ;
            visual.TextWrapping = System.Windows.TextWrapping.Wrap;
            visual.FontSize = 20;
            container.Content = visual;

            Image icon = new Image();
            icon.Margin = new Thickness(10);
            icon.Height = 70;
            icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            icon.Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/FAQ-icon.png"));

            Image backIcon = new Image();
            backIcon.Margin = new Thickness(40, 0, 0, -25);
            backIcon.MouseDown += goBackFromEditorHelp;
            backIcon.Height = 60;
            backIcon.Width = 30;
            backIcon.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            backIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            backIcon.Stretch = System.Windows.Media.Stretch.Fill;
            backIcon.RenderTransform = new RotateTransform(90, 15, 15);
            backIcon.Source = new BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Stock-Index-Down-icon.png"));

            machinesEditorGrid.Children.Clear();

            machinesEditorGrid.Children.Add(icon);
            machinesEditorGrid.Children.Add(container);
            machinesEditorGrid.Children.Add(backIcon);
        }

        /// <summary>
        /// Unlike closeEditor, this shows the level editor again rather than the main menu.
        /// </summary>
        private void goBackFromEditorHelp(object sender, MouseButtonEventArgs e)
        {
            machinesEditorGrid.Children.Clear();
            machinesEditorGrid.Visibility = Visibility.Hidden;
            levelEditorUnderlying.Visibility = Visibility.Visible;
        }

        private void writeLevelDescription(object sender, RoutedEventArgs e)
        {
            // A null description becomes an empty string so the text box starts blank. This dialog
            // is resizable, and its content sits in a ScrollViewer for long texts.
            string previousDescription = levelEditorWorkArea.Description;
            if (previousDescription == null)
            {
                previousDescription = "";
            }
            Window winScreen = new Window();
            Grid wingGrid = new Grid();
            wingGrid.Background = Brushes.Cornsilk;

            TextBox inputBox = new TextBox();
            inputBox.TextWrapping = TextWrapping.Wrap;
            inputBox.Text = previousDescription;
            inputBox.Margin = new Thickness(2, 2, 2, 40);
            inputBox.Tag = winScreen;
            wingGrid.Children.Add(inputBox);

            System.Windows.Controls.Button ok = new System.Windows.Controls.Button();
            ok.Content = "ok";
            ok.VerticalAlignment = VerticalAlignment.Bottom;
            ok.HorizontalAlignment = HorizontalAlignment.Left;
            ok.Width = 40;
            ok.Height = 30;
            ok.Margin = new Thickness(5, 0, 0, 5);
            ok.Tag = inputBox;
            ok.Click += this.saveLevelDescription;
            wingGrid.Children.Add(ok);

            System.Windows.Controls.Button cancel = new System.Windows.Controls.Button();
            cancel.Content = "cancel";
            cancel.VerticalAlignment = VerticalAlignment.Bottom;
            cancel.HorizontalAlignment = HorizontalAlignment.Left;
            cancel.Width = 40;
            cancel.Height = 30;
            cancel.Margin = new Thickness(50, 0, 0, 5);
            cancel.Tag = winScreen;
            cancel.Click += this.closeWindow;
            wingGrid.Children.Add(cancel);

            ScrollViewer mainContent = new ScrollViewer();
            mainContent.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            mainContent.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            mainContent.Content = wingGrid;

            winScreen.Content = mainContent;
            winScreen.Owner = this;
            winScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            winScreen.Width = 300;
            winScreen.Height = 300;

            winScreen.ShowDialog();
        }

        private void saveLevelDescription(object sender, RoutedEventArgs e)
        {
            TextBox inputBox = (sender as System.Windows.Controls.Button).Tag as TextBox;
            // The text is stored exactly as typed, without trimming, and an empty description is
            // allowed.
            levelEditorWorkArea.Description = inputBox.Text;
            closeWindow(inputBox, e);
        }

        private void setWorld(object sender, RoutedEventArgs e)
        {
            Window winScreen = new Window();
            Grid wingGrid = new Grid();
            wingGrid.Background = Brushes.Cornsilk;

            Label gravityLabel = new Label();
            gravityLabel.Content = "Gravity:";
            gravityLabel.Margin = new Thickness(2, 2, 2, 40);
            wingGrid.Children.Add(gravityLabel);

            // The value range is -50 to 50 in steps of 1. Only the vertical component is edited,
            // taken from the current gravity and cut to an int, so 9.8 shows as 9.
            IntegerUpDown gravity = new IntegerUpDown();
            gravity.Minimum = -50;
            gravity.Maximum = 50;
            gravity.Value = (int)levelEditorWorkArea.Gravity.Y;
            gravity.Increment = 1;
            gravity.Width = 60;
            gravity.Tag = winScreen;
            gravity.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            gravity.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            gravity.Margin = new Thickness(45, 2, 2, 5);
            wingGrid.Children.Add(gravity);

            System.Windows.Controls.Button ok = new System.Windows.Controls.Button();
            ok.Content = "ok";
            ok.VerticalAlignment = VerticalAlignment.Bottom;
            ok.HorizontalAlignment = HorizontalAlignment.Left;
            ok.Width = 40;
            ok.Height = 30;
            ok.Margin = new Thickness(5, 0, 0, 5);
            ok.Tag = gravity;
            ok.Click += this.saveWorldSetting;
            wingGrid.Children.Add(ok);

            System.Windows.Controls.Button cancel = new System.Windows.Controls.Button();
            cancel.Content = "cancel";
            cancel.VerticalAlignment = VerticalAlignment.Bottom;
            cancel.HorizontalAlignment = HorizontalAlignment.Left;
            cancel.Width = 40;
            cancel.Height = 30;
            cancel.Margin = new Thickness(50, 0, 0, 5);
            cancel.Tag = winScreen;
            cancel.Click += this.closeWindow;
            wingGrid.Children.Add(cancel);


            winScreen.Content = wingGrid;
            winScreen.ResizeMode = ResizeMode.NoResize;
            winScreen.Owner = this;
            winScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            winScreen.Width = 130;
            winScreen.Height = 100;

            winScreen.ShowDialog();
        }

        private void saveWorldSetting(object sender, RoutedEventArgs e)
        {
            // The ok button's Tag is the IntegerUpDown, whose own Tag is the dialog window.
            IntegerUpDown inputValue = (sender as System.Windows.Controls.Button).Tag as IntegerUpDown;
            if (inputValue.Value == null)
            {
                // A cleared box has no value, so 20 is used and also written back into the
                // control.
                inputValue.Value = 20;
            }

            // The horizontal component is always set to 0. Entering -10, for example, gives
            // gravity (0, -10).
            levelEditorWorkArea.Gravity = new Vector2(0, (float)inputValue.Value.Value);
            closeWindow(inputValue, e);
        }
        #endregion

        #region Both Editors

        /// <summary>
        /// Closes window individually for every Window.Tag.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeWindow(object sender, RoutedEventArgs e)
        {
            // Shared by every dialog. sender must be a FrameworkElement whose Tag is the Window:
            // the cancel and win-dialog buttons, or the TextBox, ListBox or IntegerUpDown that a
            // handler passes in directly.
            Window winScreen = (sender as FrameworkElement).Tag as Window;
            winScreen.Close();
        }

        #endregion

        #region IAppEditorCommunicator members
        /// <summary>
        /// Brings an editing screen with machines editor to the user. Does not start any of the levels etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void startMachinesEditor(object sender, RoutedEventArgs e)
        {
            // Opens the machine-type editor on the shared overlay with a white background. The
            // live dictionaries are handed over together with this window as the communicator, so
            // the editor reports back through closeEditor and saveEditor.
            machinesEditorGrid.Children.Clear();
            machinesEditorGrid.Visibility = Visibility.Visible;
            machinesEditorGrid.Background = Brushes.White;
            if (!basic.Children.Contains(machinesEditorGrid))
            {
                basic.Children.Add(machinesEditorGrid);
            }
            Panel.SetZIndex(machinesEditorGrid, 40);

            menuGrid.Visibility = Visibility.Hidden;

            machinesEditor.edit(allAbstractMachines, graphicToEdit, machineTypes, machinesEditorGrid, this);
        }

        /// <summary>
        /// Closes the machines editor. Called after user finishes using editor.
        /// </summary>
        public void closeEditor()
        {
            // Removing the children discards whatever the overlay held: the editor UI or a help
            // page. The menu is shown again afterwards.
            machinesEditorGrid.Children.Clear();
            machinesEditorGrid.Visibility = Visibility.Hidden;
            menuGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called after user created, selected or lastly saved machine type and wanted to save the changes.
        /// </summary>
        /// <param name="path"></param>
        public void saveEditor(string path)
        {
            // Reloads only the saved machine folder. loadMachine replaces an existing entry with
            // the same ID, so the new type is offered when the level editor is started again.
            closeEditor();
            loadMachine(path);
        }
        #endregion

        #region Tresting methods

        /// <summary>
        /// Used only for testing purpouses only.
        /// </summary>
        /// <returns></returns>
        public object showAllAbstractMachines()
        {
            // Builds a scrollable list of each abstract machine's name and ID. Empty or null names
            // appear as "Unknown name".
            ScrollViewer container = new ScrollViewer();
            container.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            container.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Grid returnedStuff = new Grid();
            container.Content = returnedStuff;
            int counter = 0;
            foreach (Guid key in allAbstractMachines.Keys)
            {
                string name = allAbstractMachines[key].Name;
                if (name == null || name.Equals(""))
                {
                    name = "Unknown name";
                }
                StackPanel sample = new StackPanel();
                sample.VerticalAlignment = VerticalAlignment.Top;
                sample.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                sample.Orientation = Orientation.Horizontal;
                // The Grid has no rows, so all rows share one cell, and the growing top margin
                // stacks them. The third row, for example, sits 60 pixels down.
                sample.Margin = new Thickness(10, counter, 0, 0);
                sample.Background = Brushes.Transparent;
                Label text = new Label();
                text.FontFamily = new FontFamily("Buxton Sketch");
                text.FontSize = 20;
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Margin = new Thickness(0, 0, 0, 0);
                text.Content = name;
                sample.Children.Add(text);

                TextBox id = new TextBox();
                id.FontFamily = new FontFamily("Buxton Sketch");
                id.FontSize = 20;
                id.VerticalAlignment = VerticalAlignment.Center;
                id.Margin = new Thickness(0, 0, 0, 0);
                id.Text = key.ToString();
                id.IsReadOnly = true;
                sample.Children.Add(id);

                returnedStuff.Children.Add(sample);
                counter += 30;
            }
            return container;
        }

        /// <summary>
        /// Used only for testing purpouses only.
        /// </summary>
        /// <returns></returns>
        public object showAllMachineTypes()
        {
            ScrollViewer container = new ScrollViewer();
            container.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            container.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Grid returnedStuff = new Grid();
            container.Content = returnedStuff;
            int counter = 0;
            foreach (Guid key in machineTypes.Keys)
            {
                string name = machineTypes[key].Name;
                if (name == null || name.Equals(""))
                {
                    name = "Unknown name";
                }
                StackPanel sample = new StackPanel();
                sample.HorizontalAlignment = HorizontalAlignment.Left;
                sample.VerticalAlignment = VerticalAlignment.Top;
                sample.Orientation = Orientation.Horizontal;
                sample.Margin = new Thickness(10, counter, 0, 0);
                sample.Background = Brushes.Transparent;
                // The type's own graphic is used when it is a FrameworkElement; otherwise a
                // 60-pixel placeholder image is shown.
                FrameworkElement picture = machineTypes[key].GraphicRepresentation as FrameworkElement;
                if (picture == null)
                {
                    picture = new Image();
                    picture.Height = 60;
                    (picture as Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/machineBuilder;component/Resources/Help-File-icon.png"));
                }
                picture.VerticalAlignment = VerticalAlignment.Center;
                picture.HorizontalAlignment = HorizontalAlignment.Center;
                picture.Margin = new Thickness(10, 10, 10, 10);
                // Taller pictures are scaled down to 60 pixels while keeping their aspect ratio.
                // Example: 80 by 120 gives a ratio of 2, resulting in 40 by 60.
                if (picture.Height > 60)
                {
                    double ratio = picture.Height / 60;
                    picture.Width /= ratio;
                    picture.Height /= ratio;
                }
                sample.Children.Add(picture);

                Label text = new Label();
                text.FontFamily = new FontFamily("Buxton Sketch");
                text.FontSize = 20;
                text.VerticalAlignment = VerticalAlignment.Center;
                text.Margin = new Thickness(0, 0, 0, 0);
                text.Content = name;
                sample.Children.Add(text);

                TextBox id = new TextBox();
                id.FontFamily = new FontFamily("Buxton Sketch");
                id.FontSize = 20;
                id.VerticalAlignment = VerticalAlignment.Center;
                id.Margin = new Thickness(0, 0, 0, 0);
                id.Text = key.ToString();
                id.IsReadOnly = true;
                sample.Children.Add(id);

                returnedStuff.Children.Add(sample);
                // The next row starts below this one, 20 pixels below the picture but at least 30
                // pixels, so a 60-pixel picture advances the offset by 80.
                counter += (int)Math.Max(picture.Height + 20, 30);
            }
            return container;
        }
        #endregion

        #region Help methods

        /// <summary>
        /// Returns the text between the last backslash and the last dot. Example: "...\1 Basics\2
        /// Ramp.level" gives "2 Ramp", and "a.b.level" keeps "a.b".
        /// </summary>
        private string getNameOfFile(string level)
        {
            int i = level.LastIndexOf('\\') + 1;
            return level.Substring(i, level.LastIndexOf('.') - i);
        }

        /// <summary>
        /// Returns the text after the last backslash. Without a backslash, LastIndexOf gives -1, so
        /// the whole string is returned.
        /// </summary>
        private string getNameOfDirectory(string directory)
        {
            int i = directory.LastIndexOf('\\') + 1;
            return directory.Substring(i);
        }

        /// <summary>
        /// Reads the run of digits starting at the given position as a decimal number, and returns
        /// 0 if no digit starts there. Example: "12 Ramps" from position 0 gives 1, then 12, and
        /// stops at the space.
        /// </summary>
        private int getNumber(string text, int numberStartPosition)
        {
            if (!char.IsNumber(text[numberStartPosition]))
            {
                return 0;
            }
            int number = (int)char.GetNumericValue(text[numberStartPosition++]);
            while (numberStartPosition < text.Length && char.IsNumber(text[numberStartPosition]))
            {
                number = number * 10 + (int)char.GetNumericValue(text[numberStartPosition++]);
            }

            return number;
        }
        #endregion

        #region Setting

        /// <summary>
        /// Keeps both work areas in step with the checkbox. IsChecked.Value requires the box to be
        /// checked or unchecked, never in the indeterminate state.
        /// </summary>
        private void changeErrorMessagesDecision(object sender, RoutedEventArgs e)
        {
            bool shouldShow = shouldShowErrors.IsChecked.Value;

            game.ShouldShowNotes = shouldShow;
            levelEditorWorkArea.ShouldShowNotes = shouldShow;
        }

        private void saveSettings(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Writes the single boolean that the constructor reads back. The parent folder already
            // exists because the constructor created the MT folder inside it, and write errors are
            // silently ignored.
            bool shouldShow = shouldShowErrors.IsChecked.Value;

            FileStream file = null;
            try
            {
                // OpenOrCreate does not truncate, but the reader uses only the first value, which
                // is overwritten here.
                file = new FileStream(settingFile, FileMode.OpenOrCreate);
                BinaryWriter writer = new BinaryWriter(file);
                writer.Write(shouldShow);
            }
            catch { }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
        }
        #endregion
    }
}
