/*
 * Builds the WPF editor screen for a machine's signal logic and converts that logic to and from a
 * serializable SignalLogicWrapper. The user defines accepted and sent signals, string and numeric
 * variables, and a state diagram. Each outgoing connector of the diagram (one per accepted signal,
 * plus "no signal") carries program text that is edited in a docked window. loadedPrograms maps a
 * state name, then a connector name, to its program window; the diagram's rename, delete and
 * create events keep those keys, the window titles ("Program of node -> connector") and the error
 * pane's title in step. returnMT writes states that refer to each other and to signals by index,
 * and load rebuilds signals first, then nodes and connections in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GraphicIO;
using System.Windows;
using System.Windows.Controls;
using EditorDefinition;
using System.Windows.Media;
using GeneralTools;
using WPFTools;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using Flowchart;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Windows.Data;
using NetworkModel;
using LocationSetter;
using MachineDefinition;
using SignalColor;
using SignalLogic;
using Utils;
using System.Windows.Threading;
using AvalonDock;

namespace SignalPatternEditor
{
    /// <summary>
    /// Derives from WPFEditor, from which it uses baseMachine, editedMachine, workArea,
    /// editorsOfAdditionalParts and the static closer, and overrides getLocalEditorScreens, save,
    /// returnMT, returnGMT and load.
    /// </summary>
    class SignalPatternWPFEditor : WPFEditor
    {
        /// <summary>
        /// Has the same signature as MouseButtonEventHandler, so removeAcceptedSignal and
        /// removeSentSignal can be passed to createListBoxDataTemplate and wrapped there as the
        /// remove image's MouseDown handler.
        /// </summary>
        private delegate void removeSignalDelegate(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// This character can't be part of any signal name.
        /// </summary>
        private const char forbiddenCharacter = '>';

        /// <summary>
        /// The window used to edit flowchart.
        /// </summary>
        private Diagram stateMachineWindow;

        /// <summary>
        /// Bookmark with all previously created programs for particular states.
        /// </summary>
        private MenuItem menuForPrograms;

        /// <summary>
        /// AvalonDock window containig all created programs.
        /// </summary>
        private DocumentPane programPane;

        /// <summary>
        /// Error reporter for wrong programs.
        /// </summary>
        private DockableContent error;

        /// <summary>
        /// GUI for help.
        /// </summary>
        private Grid helpGrid;

        /// <summary>
        /// Counter behind the Name of every program window and variable pane. Each use
        /// post-increments it and passes it through convertIntToString, so no two panes created by
        /// this editor share a name.
        /// </summary>
        private int programID;

        /// <summary>
        /// Identifies this machine logic: returnMT writes it as MachineID, save uses it as the file
        /// name, and load replaces it with the loaded MachineID.
        /// </summary>
        private Guid id = Guid.NewGuid();

        /// <summary>
        /// Name of the first state to be set when the machine is created.
        /// </summary>
        private NotifyingObject<string> firstStateName = new NotifyingObject<string>(null);

        /// <summary>
        /// Location setter shared by every signal row. setSignalLocation runs it with the row's
        /// shapes, and both shapeTranslation overloads read its getCenter to turn canvas positions
        /// into offsets from that center and back.
        /// </summary>
        private SignalLocationSetter signalSetterWindow = new SignalLocationSetter();
        /// <summary>
        /// Told which location image was clicked, through setDestination, before each run of the
        /// location setter.
        /// </summary>
        private SignalLocationUser signalCreatorCommunicator = new SignalLocationUser();

        /// <summary>
        /// Colour setter that setSignalColor runs with the shapes of the clicked row.
        /// </summary>
        private SignalColorSetter signalColorSetterWindow = new SignalColorSetter();

        /// <summary>
        /// List of signals which the machine can detect.
        /// Binded to the 'stateMachineWindow' and list of variables.
        /// </summary>
        private ObservableCollection<SignalGroup> acceptedSignals = new ObservableCollection<SignalGroup>();

        /// <summary>
        /// List of sent signals of the machine.
        /// </summary>
        private ObservableCollection<SignalGroupWithInitialization> sentSignals = new ObservableCollection<SignalGroupWithInitialization>();

        /// <summary>
        /// Both variable lists go to the program checker in loadErrors, to the row validation rule
        /// in createVariableSetter and to returnMT. A name may appear in only one of the two lists,
        /// because the add handlers search both before adding.
        /// </summary>
        private ObservableCollection<Variable<string>> stringVariables = new ObservableCollection<Variable<string>>();
        private ObservableCollection<Variable<int>> intVariables = new ObservableCollection<Variable<int>>();

        /// <summary>
        /// Allows user to dock and resize 'stateMachineWindow', 'programPane', 'acceptedSignals', 'sentSignals' and 'variables'.
        /// </summary>
        private DockingManager dockingManager = new DockingManager();

        /// <summary>
        /// All loaded programs associated by state name and outconnector name.
        /// </summary>
        private Dictionary<string, Dictionary<string, DockableContent>> loadedPrograms = new Dictionary<string, Dictionary<string, DockableContent>>();

        /// <summary>
        /// Supervises program.
        /// </summary>
        private CodeCheckUp codeSupervisor = new CodeCheckUp();
        /// <summary>
        /// Delays checking while the user types. setCheckinProgram restarts the timer on each text
        /// change and keeps the edited TextBox in its Tag; checkProgram runs once the interval
        /// passes with no further change.
        /// </summary>
        private DispatcherTimer checkingTimer = new DispatcherTimer();


        /// <summary>
        /// Constructor.
        /// </summary>
        public SignalPatternWPFEditor(IAbstractMachine editedMAchine)
            : base(editedMAchine)
        {
            // Two seconds without typing trigger one check, so a burst of keystrokes leads to a
            // single call to the checker.
            checkingTimer.Interval = new TimeSpan(0, 0, 2);
            checkingTimer.Tick += new EventHandler(checkProgram);
        }

        /// <summary>
        /// Checks whether the name can be used for a new accepted signal.
        /// </summary>
        private bool isAcceptedSignalNameOK(string newItem)
        {
            // The tests run in the order empty, '>', duplicate. The first failure shows its
            // message and returns false, so later tests are not reached.
            if (newItem.Equals(string.Empty))
            {
                complain("New item cannot be empty string.");
                return false;
            }
            else
            {
                if (newItem.Contains(forbiddenCharacter))
                {
                    complain("'>' cannot be part of signal name.");
                    return false;
                }
                else
                {
                    // The duplicate test builds a name-only SignalGroup and relies on the
                    // collection's Contains, which uses SignalGroup's Equals; removal and renaming
                    // look items up the same way.
                    if (acceptedSignals.Contains(new SignalGroup(newItem)))
                    {
                        complain("This signal name already exist.");
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Same three tests as isAcceptedSignalNameOK, run against sentSignals. The two lists are
        /// checked separately, so one name can be both an accepted and a sent signal.
        /// </summary>
        private bool isSentSignalNameOK(string newItem)
        {
            if (newItem.Equals(string.Empty))
            {
                complain("New item cannot be empty string.");
                return false;
            }
            else
            {
                if (newItem.Contains(forbiddenCharacter))
                {
                    complain("'>' cannot be part of signal name.");
                    return false;
                }
                else
                {
                    if (sentSignals.Contains(new SignalGroupWithInitialization(newItem)))
                    {
                        complain("This signal name already exist.");
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Key handler of the accepted-signal text box. Only Return adds a signal, by forwarding
        /// the text box itself as sender to the routed overload.
        /// </summary>
        private void addAcceptedSignal(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                addAcceptedSignal(sender, new RoutedEventArgs());
            }
            return;
        }

        private void addAcceptedSignal(object sender, RoutedEventArgs e)
        {
            // Serves both the text box (key path) and the Add button, whose Tag was set to that
            // text box in createAvalonDock.
            TextBox newItemName;
            if (sender is TextBox)
            {
                newItemName = sender as TextBox;
            }
            else
            {
                newItemName = (sender as FrameworkElement).Tag as TextBox;
            }

            if (isAcceptedSignalNameOK(newItemName.Text))
            {
                // "no signal" passes the general tests but is refused, because it is the
                // out-connector name given to the Diagram constructor and it is handled specially
                // in connector renames and in acceptedSignalToIntTransformation.
                if (newItemName.Text.Equals("no signal"))
                {
                    complain("This name already exist.");
                    return;
                }
                else
                {
                    string name = newItemName.Text;
                    // The signal is listed only if the diagram accepted the new output, which
                    // keeps acceptedSignals and the diagram's out-connectors in step.
                    if (stateMachineWindow.addOutput(name))
                    {
                        acceptedSignals.Add(new SignalGroup(name));
                    }
                }
            }
            // The box is cleared whether or not the name was accepted.
            newItemName.Text = string.Empty;
            return;
        }

        private void addSentSignal(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                addSentSignal(sender, new RoutedEventArgs());
            }
            return;
        }

        private void addSentSignal(object sender, RoutedEventArgs e)
        {
            TextBox newItemName;
            if (sender is TextBox)
            {
                newItemName = sender as TextBox;
            }
            else
            {
                newItemName = (sender as FrameworkElement).Tag as TextBox;
            }

            // "Touch" is reserved as a sent-signal name and is refused before the other tests run.
            if (newItemName.Text.Equals("Touch"))
            {
                complain("Touch is already defined as sent signal.");
            }
            else
            {
                if (isSentSignalNameOK(newItemName.Text))
                {
                    string name = newItemName.Text;
                    // The CheckBox is reached through the text box's Tag, set in createAvalonDock.
                    // A null IsChecked counts as not initial.
                    bool isInit = ((CheckBox)newItemName.Tag).IsChecked ?? false;

                    // Unlike accepted signals, sent signals get no diagram connector and no
                    // program windows.
                    sentSignals.Add(new SignalGroupWithInitialization(name, isInit));
                }
            }
            newItemName.Text = string.Empty;
            return;
        }

        #region List button functions
        private void removeAcceptedSignal(object sender, MouseButtonEventArgs e)
        {
            // The clicked image's DataContext is the list item, because the image belongs to the
            // ItemTemplate built by createListBoxDataTemplate.
            string outputName = ((SignalGroup)(sender as Image).DataContext).Name;
            acceptedSignals.Remove(new SignalGroup(outputName));
            stateMachineWindow.removeOutput(outputName);

            DockableContent program;
            // Only the inner dictionaries change inside this loop, so enumerating the outer Keys
            // stays valid. Every state that has a window for this connector loses it.
            foreach (string node in loadedPrograms.Keys)
            {
                if (loadedPrograms[node].Keys.Contains(outputName))
                {
                    program = loadedPrograms[node][outputName];
                    loadedPrograms[node].Remove(outputName);
                    // Making the window closeable and turning off hide-on-close lets Close remove
                    // it rather than only hide it. The dictionary entry is dropped first, so later
                    // lookups no longer find it.
                    program.IsCloseable = true;
                    program.HideOnClose = false;
                    program.Close();
                }
            }

            // If the error pane reports on this connector, it gets back its default title and is
            // closed. The match is on " -> name" alone, so a report for any state's connector of
            // that name counts.
            if (error.Title != null && error.Title.Contains(" -> " + outputName))
            {
                error.Title = "Errors";
                error.Close();
            }
        }

        /// <summary>
        /// Only removes the list entry; a sent signal has no connector or program window to close.
        /// </summary>
        private void removeSentSignal(object sender, MouseButtonEventArgs e)
        {
            string outputName = ((SignalGroup)(sender as Image).DataContext).Name;
            sentSignals.Remove(new SignalGroupWithInitialization(outputName));

            return;
        }
        #endregion

        /// <summary>
        /// Every validation message in this editor is shown through this modal box.
        /// </summary>
        private void complain(string complaint)
        {
            MessageBox.Show(complaint);
        }



        #region Events from visual programming node subwindow
        /// <summary>
        /// If outconnector is clicked then a program opens. The DockableContent is created, initialized and then added to the program pane.
        /// </summary>
        private void stateMachineWindow_OpenContent(object sender, Diagram.ContentEventArgs e)
        {
            // Clicking an out-connector opens its program, using the content the diagram stores
            // for that connection.
            createProgram(e.NodeName, e.OutConnectorName, e.Content);
            return;
        }

        private void createProgram(string nodeName, string outConnectorName, object content)
        {
            // Makes sure the state has an inner dictionary before any lookup by connector name.
            if (!loadedPrograms.ContainsKey(nodeName))
            {
                loadedPrograms.Add(nodeName, new Dictionary<string, DockableContent>());
            }

            // An existing window gets the given content as its text. A missing window is created
            // by createProgramGui instead and is checked with an empty text box.
            if (loadedPrograms[nodeName].ContainsKey(outConnectorName))
            {
                string text;
                // Null content shows as an empty program.
                if (content == null)
                    text = string.Empty;
                else
                    text = content.ToString();
                
                // A Parent of null means the window is no longer in programPane, so it is added
                // back before being shown.
                if (loadedPrograms[nodeName][outConnectorName].Parent == null)
                    programPane.Items.Add(loadedPrograms[nodeName][outConnectorName]);

                // The program TextBox is normally Children[0] of the window's Grid, because
                // createProgramGui adds it first. Children[1] is tried when the first child is not
                // a TextBox.
                TextBox programText = ((loadedPrograms[nodeName][outConnectorName].Content as Grid).Children[0] as TextBox);
                if (programText != null)
                {
                    programText.Text = text;
                }
                else
                {
                    programText = ((loadedPrograms[nodeName][outConnectorName].Content as Grid).Children[1] as TextBox);
                    if (programText != null)
                    {
                        programText.Text = text;
                    }
                }

                // Rechecks the new text, then brings the error pane and the program window to the
                // front.
                loadErrors(programText, nodeName, outConnectorName);

            }
            else
            {
                createProgramGui(nodeName, outConnectorName, true);
            }
            return;
        }

        private void loadProgram(string nodeName, string outConnectorName, object content)
        {
            if (!loadedPrograms.ContainsKey(nodeName))
            {
                loadedPrograms.Add(nodeName, new Dictionary<string, DockableContent>());
            }

            // Unlike createProgram, a missing window is created first and then still receives the
            // content, so loaded code always ends up in the text box.
            if (!loadedPrograms[nodeName].ContainsKey(outConnectorName))
            {
                // createProgramGui already checks the empty text box; the check below runs again
                // on the loaded text.
                createProgramGui(nodeName, outConnectorName, true);
            }

            string text;
            if (content == null)
                text = string.Empty;
            else
                text = content.ToString();

            if (loadedPrograms[nodeName][outConnectorName].Parent == null)
                programPane.Items.Add(loadedPrograms[nodeName][outConnectorName]);

            TextBox programText = ((loadedPrograms[nodeName][outConnectorName].Content as Grid).Children[0] as TextBox);
            if (programText != null)
            {
                programText.Text = text;
            }
            else
            {
                programText = ((loadedPrograms[nodeName][outConnectorName].Content as Grid).Children[1] as TextBox);
                if (programText != null)
                {
                    programText.Text = text;
                }
            }

            loadErrors(programText, nodeName, outConnectorName);
            return;
        }

        private void programSave(object sender, RoutedEventArgs e)
        {
            // The Save button's Tag is the program TextBox, set in createProgramGui. The window
            // title is reached through the TextBox's Grid and that Grid's parent DockableContent.
            TextBox programText = (TextBox)(((Button)sender).Tag);
            StringBuilder sb = new StringBuilder(((DockableContent)((programText.Parent as Grid).Parent)).Title);
            // Removes the 11 characters of "Program of ", leaving "node -> connector".
            sb.Remove(0, 11);
            int pos = sb.ToString().IndexOf(forbiddenCharacter);
            // The node name is everything before " ->" and the connector name everything after ">
            // ". For "A -> B" the '>' is at index 3, so the node is the first 1 character, "A",
            // and the connector starts at index 5 with length 6 - 3 - 2 = 1, giving "B". The first
            // '>' is taken as the separator.
            stateMachineWindow.SaveContent(programText.Text, sb.ToString(0, pos - 2), sb.ToString(pos + 2, sb.Length - pos - 2));
            return;
        }

        private void setCheckinProgram(object sender, TextChangedEventArgs e)
        {
            // Stop followed by Start restarts the full interval, so only the last change in a
            // burst leads to a check.
            checkingTimer.Stop();
            // Only one TextBox is remembered. Editing another program before the tick moves the
            // pending check to that program.
            checkingTimer.Tag = sender;
            checkingTimer.Start();
        }

        private void checkProgram(object sender, EventArgs e)
        {
            // The timer is stopped first, so it fires once per pause rather than every two
            // seconds.
            checkingTimer.Stop();
            loadErrors((TextBox)checkingTimer.Tag);
        }



        /// <summary>
        /// Recovers the node and connector names from the window title the same way programSave
        /// does, then runs the full check.
        /// </summary>
        internal void loadErrors(TextBox programText)
        {
            // parsing header
            StringBuilder sb = new StringBuilder(((DockableContent)((programText.Parent as Grid).Parent)).Title);
            sb.Remove(0, 11);
            int pos = sb.ToString().IndexOf(forbiddenCharacter);
            loadErrors(programText, sb.ToString(0, pos - 2), sb.ToString(pos + 2, sb.Length - pos - 2));
            return;
        }

        /// <summary>
        /// Checks and reports one program. The checker's message replaces the error pane's text,
        /// and the pane is retitled "Errors of node -&gt; connector" so that the rename and delete
        /// handlers can match it. The program window must already be registered in loadedPrograms
        /// under these names, or the lookups at the end throw.
        /// </summary>
        internal void loadErrors(TextBox programText, string nodeName, string connectorName)
        {
            // save code
            string printableMessage = null;
            // The program text and the current variable arrays go to the checker; its message
            // comes back through the ref argument.
            codeSupervisor.checkAndSave(programText.Text, stringVariables.ToArray(), intVariables.ToArray(), 0, false, ref printableMessage);

            // load errors
            (error.Content as TextBox).Text = printableMessage;
            error.Title = "Errors of " + nodeName + " -> " + connectorName;
            // Calling Hide and then Show redisplays the pane whatever state it was in before.
            error.Hide();
            error.Show();

            // move program window infront
            loadedPrograms[nodeName][connectorName].Hide();
            loadedPrograms[nodeName][connectorName].Show();
            loadedPrograms[nodeName][connectorName].Activate();
            return;
        }

        private void stateMachineWindow_ConnectorNameChanged(object sender, Flowchart.Diagram.NameChangedArgs e)
        {
            // "no signal" can't be renamed. The diagram is told to rename the connector back from
            // the new name to the old one, and the user is warned.
            if (e.OldName.Equals("no signal"))
            {
                stateMachineWindow.changeOutConnectorName(e.NewName, e.OldName);
                complain("Name of 'no signal' can't be changed!");
                return;
            }

            // A rename to "no signal" stops here, before the accepted-signal list, the program
            // keys and the error title are changed.
            if (e.NewName.Equals("no signal"))
            {
                return;
            }

            // Finds the signal through a name-only SignalGroup, as the add and remove paths do,
            // and renames it in place.
            int signalID = acceptedSignals.IndexOf(new SignalGroup(e.OldName));
            acceptedSignals[signalID].Name = e.NewName;

            DockableContent program;
            // Each state's window for the old connector is re-keyed and retitled, so later title
            // parsing and lookups use the new name.
            foreach (string node in loadedPrograms.Keys)
            {
                if (loadedPrograms[node].ContainsKey(e.OldName))
                {
                    program = loadedPrograms[node][e.OldName];
                    loadedPrograms[node].Remove(e.OldName);
                    program.Title = "Program of " + node + " -> " + e.NewName;
                    loadedPrograms[node].Add(e.NewName, program);
                }
            }

            // Keeps the error title in step. For "Errors of A -> B" renamed to C, the text before
            // the '>' is "Errors of A -", and appending "> C" gives "Errors of A -> C".
            if (error.Title != null && error.Title.Contains(" -> " + e.OldName))
            {
                int pos = error.Title.IndexOf(forbiddenCharacter);
                error.Title = error.Title.Substring(0, pos) + "> " + e.NewName;
            }
        }

        private void stateMachineWindow_NodeNameChanged(object sender, Flowchart.Diagram.NameChangedArgs e)
        {
            // The initial state is tracked by name, so it follows the rename.
            if (e.OldName.Equals(firstStateName.Value))
            {
                firstStateName.Value = e.NewName;
            }

            // A state that never had a program window needs no further change.
            if (!loadedPrograms.ContainsKey(e.OldName))
                return;

            // The whole inner dictionary moves to the new key, and each of its window titles is
            // rebuilt with the new state name.
            Dictionary<string, DockableContent> stateDictionary = loadedPrograms[e.OldName];
            loadedPrograms.Remove(e.OldName);
            foreach (string outConnector in stateDictionary.Keys)
            {
                stateDictionary[outConnector].Title = "Program of " + e.NewName + " -> " + outConnector;
            }

            loadedPrograms.Add(e.NewName, stateDictionary);
            // The error title is rebuilt from its '>' onward. "Errors of A -> B", with A renamed
            // to N, keeps "> B" and becomes "Errors of N -> B".
            if (error != null && error.Title.Contains(e.OldName + " -> "))
            {
                int pos = error.Title.IndexOf(forbiddenCharacter);
                error.Title = "Errors of " + e.NewName + " -" + error.Title.Substring(pos);
            }
        }

        private void stateMachineWindow_ConnectorDelete(object sender, Flowchart.Diagram.ConnectionEventArgs e)
        {
            // There is nothing to close if no window exists for this state and connector.
            if (!loadedPrograms.ContainsKey(e.NodeName))
                return;

            if (!loadedPrograms[e.NodeName].ContainsKey(e.OutConnectorName))
                return;

            DockableContent program = loadedPrograms[e.NodeName][e.OutConnectorName];
            loadedPrograms[e.NodeName].Remove(e.OutConnectorName);
            // Same close sequence as in removeAcceptedSignal, so the window is removed rather than
            // hidden.
            program.IsCloseable = true;
            program.HideOnClose = false;
            program.Close();

            // Here the match includes the state name, so only this state's error report is
            // cleared.
            if (error.Title != null && error.Title.Contains(e.NodeName + " -> " + e.OutConnectorName))
            {
                error.Title = "Errors";
                error.Close();
            }
            return;
        }

        private void stateMachineWindow_NodeDelete(object sender, Flowchart.Diagram.NodeDeleteEventArgs e)
        {
            // Drops the state's window dictionary; Remove on a missing key just returns false.
            loadedPrograms.Remove(e.NodeName);
            // When the initial state is deleted, whichever node is now first in the network
            // becomes the initial state. This needs at least one node to remain.
            if (e.NodeName.Equals(firstStateName.Value))
            {
                firstStateName.Value = stateMachineWindow.ViewModel.network.Nodes[0].Name;
            }
        }

        private void stateMachineWindow_ConnectionCreate(object sender, Flowchart.Diagram.ConnectionEventArgs e)
        {
            if (!loadedPrograms.ContainsKey(e.NodeName))
            {
                loadedPrograms.Add(e.NodeName, new Dictionary<string, DockableContent>());
            }

            // A new connection gets its program window at once: createProgramGui creates it
            // hidden, and loadErrors checks the empty text and shows it. If a window for this
            // state and connector already exists, its text is replaced by the empty content.
            createProgram(e.NodeName, e.OutConnectorName, string.Empty);
        }
        #endregion

        private void setSignalLocation(object sender, MouseButtonEventArgs e)
        {
            Image locationImage = (Image)sender;
            // The clicked image is registered as the destination before the setter runs.
            signalCreatorCommunicator.setDestination(locationImage);
            // The image's DataContext is bound two-way to the row's SignalValues in
            // createListBoxDataTemplate. A row without shapes gets an empty array.
            SignalShape[] listOfSignalShapes = locationImage.DataContext as SignalShape[];
            if (listOfSignalShapes == null)
                listOfSignalShapes = new SignalShape[0];

            FrameworkElement machineVisual = this.baseMachine.Visual as FrameworkElement;
            // The setter works over workArea, using the machine's visual and the current shapes.
            this.signalSetterWindow.run(workArea, machineVisual, signalCreatorCommunicator, listOfSignalShapes);
        }

        private void setSignalColor(object sender, MouseButtonEventArgs e)
        {
            // The colour image shares a StackPanel with the row's other images. Children[1] is the
            // location image because createListBoxDataTemplate appends remove, location, colour
            // and text in that order, so reordering that template breaks this lookup.
            StackPanel parent = (StackPanel)((Image)sender).Parent;
            Image imageWithLocalization = (Image)parent.Children[1];
            // The location image's DataContext holds the row's shapes, as in setSignalLocation.
            SignalShape[] listOfSignalShapes = imageWithLocalization.DataContext as SignalShape[];
            if (listOfSignalShapes == null)
                listOfSignalShapes = new SignalShape[0];

            FrameworkElement machineVisual = this.baseMachine.Visual as FrameworkElement;
            this.signalColorSetterWindow.run(workArea, machineVisual, listOfSignalShapes);
        }

        #region Avalon Dock manipulation
        /// <summary>
        /// Used for menu items binding. Let user to show or hide the DockableContent.
        /// </summary>
        private bool dockableContentFilter(object sender)
        {
            // Filter for the View menu's list of docked panes. The error pane (by Name "error")
            // and program windows (by title prefix) are left out, and program windows are reached
            // through the Programs submenu instead. Anything that is not a DockableContent is left
            // out too.
            DockableContent content = sender as DockableContent;
            if (content != null)
            {
                if (content.Name == "error" || content.Title.Contains("Program of "))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The opposite test: only DockableContents whose title marks them as program windows pass.
        /// </summary>
        private bool programFilter(object sender)
        {
            DockableContent content = sender as DockableContent;
            if (content != null)
            {
                if (content.Title.Contains("Program of "))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// First screen creation and its GUI is created here.
        /// </summary>
        private TabItem createFirstScreen()
        {
            Grid signalPattern = new Grid();

            signalPattern.RowDefinitions.Add(new RowDefinition());
            signalPattern.RowDefinitions.Add(new RowDefinition());

            // Row 0 is a 24-pixel menu bar; row 1 takes the remaining height for the docking area.
            signalPattern.RowDefinitions[0].Height = new GridLength(24, GridUnitType.Pixel);
            signalPattern.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            // The docking area must be built before the menu. createMenu binds to
            // stateMachineWindow's nodes and connections and to dockingManager's contents, and
            // these exist only after createAvalonDock.
            createAvalonDock(signalPattern, 1);

            createMenu(signalPattern, 0);

            TabItem signalPatternScreen = new TabItem();
            signalPatternScreen.Header = "Signal Logic";
            signalPatternScreen.Content = signalPattern;

            return signalPatternScreen;
        }

        protected override TabItem[] getLocalEditorScreens()
        {
            // The editor contributes a single tab, headed "Signal Logic".
            TabItem[] ret = new TabItem[1];
            ret[0] = createFirstScreen();
            return ret;
        }

        /// <summary>
        /// Creates dock window which allows to dock and resize variables, signals, flowchart and programs.
        /// </summary>
        private void createAvalonDock(Grid parent, int row)
        {
            dockingManager.Background = Brushes.Navy;

            // Layout: a horizontal panel holds the left column (the state diagram and, when
            // available, the machine list) and a vertical middle column. The middle column stacks
            // the signal and variable panes, the program document pane and the error pane.
            ResizingPanel columns = new ResizingPanel();
            columns.Orientation = Orientation.Horizontal;

            DockablePane leftColumn = new DockablePane();
            // The left column starts 400 pixels wide.
            ResizingPanel.SetResizeWidth(leftColumn, new GridLength(400, GridUnitType.Pixel));

            ResizingPanel middleColumn = new ResizingPanel();
            middleColumn.Orientation = Orientation.Vertical;

            DockablePane middleColumnTop = new DockablePane();
            DockablePane middleColumnBottom = new DockablePane();
            programPane = new DocumentPane();

            {
                DockableContent stateMachineContent = new DockableContent();
                stateMachineContent.Name = "FiniteStateMachine";
                stateMachineContent.Title = "Finite-state machine";

                // The diagram receives "input", "no signal" and the same forbidden character. Its
                // events are wired to the handlers that keep loadedPrograms, firstStateName and
                // the error pane in step.
                stateMachineWindow = new Diagram("input", "no signal", new char[] { forbiddenCharacter });
                stateMachineWindow.ContentClick += stateMachineWindow_OpenContent;
                stateMachineWindow.NodeNameChanged += stateMachineWindow_NodeNameChanged;
                stateMachineWindow.ConnectorNameChanged += stateMachineWindow_ConnectorNameChanged;
                stateMachineWindow.ConnectionDelete += stateMachineWindow_ConnectorDelete;
                stateMachineWindow.ConnectionCreate += stateMachineWindow_ConnectionCreate;
                stateMachineWindow.NodeDelete += stateMachineWindow_NodeDelete;

                stateMachineContent.Content = stateMachineWindow;
                (stateMachineContent.Content as Diagram).Width = stateMachineContent.Width;
                (stateMachineContent.Content as Diagram).Height = stateMachineContent.Height;
                leftColumn.Items.Add(stateMachineContent);

                // The diagram's first node is the initial state until another one is chosen.
                firstStateName.Value = stateMachineWindow.ViewModel.network.Nodes[0].Name;

                // The list of machine types is docked only if closer returns a FrameworkElement.
                object machineTypes = WPFEditor.closer.showAllMachineTypes();
                if (machineTypes is FrameworkElement)
                {
                    DockableContent machineList = new DockableContent();
                    machineList.Title = "List of existing machines";
                    machineList.Name = "existingMachines";
                    machineList.Content = machineTypes;
                    (machineList.Content as FrameworkElement).Width = machineList.Width;
                    (machineList.Content as FrameworkElement).Height = machineList.Height;
                    leftColumn.Items.Add(machineList);
                }
            }

            {
                DockableContent acceptedSignalsContent = new DockableContent();
                acceptedSignalsContent.Title = "Accepted signals";
                acceptedSignalsContent.Name = "acceptedSignals";

                Grid signalPatternContent = new Grid();

                ListBox signalPatternList = new ListBox();
                // The bottom margin of 28 leaves room below the list for the add button and the
                // text box.
                signalPatternList.Margin = new Thickness(5, 5, 5, 28);
                signalPatternContent.Children.Add(signalPatternList);

                Button addSignalPatternButton = new Button();
                addSignalPatternButton.Content = "Add new signal";
                addSignalPatternButton.Margin = new Thickness(5, 3, 5, 3);
                addSignalPatternButton.VerticalAlignment = VerticalAlignment.Bottom;
                addSignalPatternButton.HorizontalAlignment = HorizontalAlignment.Left;
                addSignalPatternButton.Click += addAcceptedSignal;
                signalPatternContent.Children.Add(addSignalPatternButton);

                TextBox addSignalPatternBox = new TextBox();
                addSignalPatternBox.Margin = new Thickness(100, 3, 0, 3);
                addSignalPatternBox.VerticalAlignment = VerticalAlignment.Bottom;
                addSignalPatternBox.HorizontalAlignment = HorizontalAlignment.Left;
                addSignalPatternBox.Width = 100;
                addSignalPatternBox.KeyDown += addAcceptedSignal;
                // The button's Tag points to the text box, so addAcceptedSignal can read the name
                // whichever control raised the event.
                addSignalPatternButton.Tag = addSignalPatternBox;
                signalPatternContent.Children.Add(addSignalPatternBox);

                acceptedSignalsContent.Content = signalPatternContent;

                (acceptedSignalsContent.Content as Grid).Width = acceptedSignalsContent.Width;
                (acceptedSignalsContent.Content as Grid).Height = acceptedSignalsContent.Height;

                signalPatternList.ItemsSource = acceptedSignals;
                // Each row gets the remove, location and colour images and the name;
                // removeAcceptedSignal is its remove handler.
                signalPatternList.ItemTemplate = createListBoxDataTemplate(this.removeAcceptedSignal);

                middleColumnTop.Items.Add(acceptedSignalsContent);
            }

            {
                DockableContent sentSignalsContent = new DockableContent();
                sentSignalsContent.Title = "Sent signals";
                sentSignalsContent.Name = "sentSignals";

                Grid signalPatternContent = new Grid();

                ListBox signalPatternList = new ListBox();
                signalPatternList.Margin = new Thickness(5, 5, 5, 28);
                signalPatternContent.Children.Add(signalPatternList);

                Button addSignalPatternButton = new Button();
                addSignalPatternButton.Content = "Add new signal";
                addSignalPatternButton.Margin = new Thickness(5, 3, 5, 3);
                addSignalPatternButton.VerticalAlignment = VerticalAlignment.Bottom;
                addSignalPatternButton.HorizontalAlignment = HorizontalAlignment.Left;
                addSignalPatternButton.Click += addSentSignal;
                signalPatternContent.Children.Add(addSignalPatternButton);

                TextBox addSignalPatternBox = new TextBox();
                addSignalPatternBox.Margin = new Thickness(100, 3, 0, 3);
                addSignalPatternBox.VerticalAlignment = VerticalAlignment.Bottom;
                addSignalPatternBox.HorizontalAlignment = HorizontalAlignment.Left;
                addSignalPatternBox.Width = 100;
                addSignalPatternBox.KeyDown += addSentSignal;
                addSignalPatternButton.Tag = addSignalPatternBox;
                signalPatternContent.Children.Add(addSignalPatternBox);

                CheckBox isInitCheckBox = new CheckBox();
                isInitCheckBox.IsChecked = true;
                isInitCheckBox.Content = "is initial";
                isInitCheckBox.Margin = new Thickness(205, 3, 0, 3);
                isInitCheckBox.VerticalAlignment = VerticalAlignment.Bottom;
                isInitCheckBox.HorizontalAlignment = HorizontalAlignment.Left;
                // The "is initial" box starts checked and is reached from the text box through its
                // Tag, so new sent signals are initial by default.
                addSignalPatternBox.Tag = isInitCheckBox;
                signalPatternContent.Children.Add(isInitCheckBox);

                sentSignalsContent.Content = signalPatternContent;

                (sentSignalsContent.Content as Grid).Width = sentSignalsContent.Width;
                (sentSignalsContent.Content as Grid).Height = sentSignalsContent.Height;

                signalPatternList.ItemsSource = sentSignals;
                signalPatternList.ItemTemplate = createListBoxDataTemplate(this.removeSentSignal);

                middleColumnTop.Items.Add(sentSignalsContent);
            }

            {
                // The error pane is created here and is only hidden at the end of this method,
                // after the docking manager has its content.
                error = new DockableContent();
                createProgramErrorGui();
                middleColumnBottom.Items.Add(error);
            }

            columns.Children.Add(leftColumn);
            columns.Children.Add(middleColumn);
            middleColumn.Children.Add(middleColumnTop);
            // programPane sits between the signal panes and the error pane.
            middleColumn.Children.Add(programPane);
            middleColumn.Children.Add(middleColumnBottom);

            dockingManager.Content = columns;

            // Both variable panes are added to the same top pane as the signal lists.
            createVariableSetter<String>(middleColumnTop, stringVariables, "List of string variables");
            createVariableSetter<int>(middleColumnTop, intVariables, "List of numeric variables");

            parent.Children.Add(dockingManager);
            dockingManager.SetValue(Grid.RowProperty, row);

            error.Hide();
        }
        #endregion

        #region Menu
        /// <summary>
        /// Creates menu.
        /// </summary>
        private void createMenu(Grid parent, int row)
        {
            Menu menu = new Menu();

            MenuItem fileMenu = new MenuItem();
            fileMenu.Header = "File";
            {
                MenuItem createNode = new MenuItem();
                createNode.Header = "create node";
                createNode.Click += createNode_Click;

                fileMenu.Items.Add(createNode);
            }
            menu.Items.Add(fileMenu);
            

            MenuItem initMenu = new MenuItem();
            initMenu.Header = "Initialization";
            {
                // The Initial state submenu lists the diagram's nodes. Each item's check mark
                // comes from InitStateConverter, fed with firstStateName.Value and the item's own
                // Header, and clicking an item sets firstStateName through menuInitStateClicked.
                MenuItem initState = new MenuItem();
                initState.Header = "Initial state";
                initState.ItemsSource = stateMachineWindow.ViewModel.network.Nodes;
                DataTemplate initStateDataTemplate = new DataTemplate();
                FrameworkElementFactory initStateText = new FrameworkElementFactory(typeof(TextBlock));
                Binding initStateBinding = new Binding("Name");
                initStateText.SetBinding(TextBlock.TextProperty, initStateBinding);
                initStateDataTemplate.VisualTree = initStateText;
                initState.ItemTemplate = initStateDataTemplate;
                initState.ItemContainerStyle = new Style
                {
                    Setters = 
                    { 
                        new Setter
                        {
                            // Items aren't checkable, so a click does not toggle them; the check
                            // mark only follows the binding.
                            Property = MenuItem.IsCheckableProperty,
                            Value = false
                        },
                        new Setter
                        {
                            Property = MenuItem.IsCheckedProperty,
                            Value = new MultiBinding
                            {
                                Bindings = 
                                {
                                    new Binding("Value")
                                    {
                                        // Binding to the NotifyingObject updates the check marks
                                        // whenever firstStateName changes, whether through this
                                        // menu, a rename, a delete or load.
                                        Source = this.firstStateName,
                                        Mode = BindingMode.OneWay
                                    },
                                    new Binding("Header")
                                    {
                                        Mode = BindingMode.OneWay,
                                        RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                                    }
                                },
                                Converter = new InitStateConverter()
                            }
                        },
                        new EventSetter
                        {
                            Event = MenuItem.ClickEvent,
                            Handler = new RoutedEventHandler(menuInitStateClicked)
                        }
                    }
                };
                initMenu.Items.Add(initState);
            }

            {
                MenuItem initSentSignals = new MenuItem();
                initSentSignals.Header = "Initial sent signals";
                // One checkable item per sent signal, showing IsInit. The binding is one-way, so
                // the Checked and Unchecked handlers are what write IsInit back.
                initSentSignals.ItemsSource = sentSignals;
                initSentSignals.ItemContainerStyle = new Style
                {
                    Setters =
                    {
                        new Setter
                        {
                            Property = MenuItem.IsCheckableProperty,
                            Value = true
                        },
                        new Setter
                        {
                            Property = MenuItem.IsCheckedProperty,
                            Value = new Binding("IsInit")
                            {
                                Mode = BindingMode.OneWay
                            }
                        },
                        new EventSetter
                        {
                            Event = MenuItem.CheckedEvent,
                            Handler = new RoutedEventHandler(sentSigItemCheckedChanged)
                        },
                        new EventSetter
                        {
                            Event = MenuItem.UncheckedEvent,
                            Handler = new RoutedEventHandler(sentSigItemCheckedChanged)
                        }
                    }
                };
                initMenu.Items.Add(initSentSignals);
            }
            menu.Items.Add(initMenu);


            // The default view of the docking manager's contents is filtered by
            // dockableContentFilter. The same view feeds the View menu below, so the filter
            // decides which panes are listed there.
            ListCollectionView dockingList = CollectionViewSource.GetDefaultView(dockingManager.DockableContents) as ListCollectionView;
            dockingList.Filter = dockableContentFilter;

            MenuItem viewMenu = new MenuItem();
            viewMenu.Header = "View";
            {
                DataTemplate dockingTemplate = new DataTemplate();
                FrameworkElementFactory dockingText = new FrameworkElementFactory(typeof(TextBlock));
                dockingText.SetBinding(TextBlock.TextProperty, new Binding("Title"));
                dockingTemplate.VisualTree = dockingText;

                viewMenu.ItemTemplate = dockingTemplate;

                // The View menu's items come from a CompositeCollection: the Programs submenu, a
                // separator, then the filtered pane list.
                CompositeCollection cc = new CompositeCollection();

                CollectionContainer dockingContainer = new CollectionContainer();
                dockingContainer.Collection = dockingList;

                viewMenu.ItemContainerStyle = new Style
                {
                    Setters =
                    {
                        new Setter
                        {
                            // Pane items are checkable. Their check mark comes from each pane's
                            // State through AvalonDockStateConverter, and checking or unchecking
                            // an item shows or hides the pane.
                            Property = MenuItem.IsCheckableProperty,
                            Value = true
                        },
                        new Setter
                        {
                            Property = MenuItem.IsCheckedProperty,
                            Value = new Binding("State")
                            {
                                Mode = BindingMode.OneWay,
                                Converter = new AvalonDockStateConverter()
                            }
                        },
                        new EventSetter
                        {
                            Event = MenuItem.CheckedEvent,
                            Handler = new RoutedEventHandler(avalonDockItemCheckedChanged)
                        },
                        new EventSetter
                        {
                            Event = MenuItem.UncheckedEvent,
                            Handler = new RoutedEventHandler(avalonDockItemCheckedChanged)
                        }
                    }
                };

                // Program entries are labelled by ProgramNameConverter, built from the
                // connection's source connector name and the name of that connector's node.
                DataTemplate programTemplate = new DataTemplate();
                FrameworkElementFactory programText = new FrameworkElementFactory(typeof(TextBlock));
                MultiBinding programNameBinding = new MultiBinding();
                programNameBinding.Bindings.Add(new Binding("SourceConnector.Name"));
                programNameBinding.Bindings.Add(new Binding("SourceConnector.ParentNode.Name"));
                programNameBinding.Mode = BindingMode.OneWay;
                programNameBinding.Converter = new ProgramNameConverter();
                programText.SetBinding(TextBlock.TextProperty, programNameBinding);
                programTemplate.VisualTree = programText;
                
                menuForPrograms = new MenuItem();
                menuForPrograms.Header = "Programs";
                // The Programs header itself is kept unchecked and not checkable.
                menuForPrograms.Style = new Style
                {
                    Setters = 
                    { 
                        new Setter
                        {
                            Property = MenuItem.IsCheckableProperty,
                            Value = false
                        },
                        new Setter
                        {
                            Property = MenuItem.IsCheckedProperty,
                            Value = false
                        }
                    }
                };
                // One entry per diagram connection.
                menuForPrograms.ItemsSource = stateMachineWindow.ViewModel.network.Connections;
                menuForPrograms.ItemTemplate = programTemplate;
                // Each entry's check mark is computed by ProgramStateConverter from the entry's
                // Header (the connection), with loadedPrograms as parameter. Both handlers are
                // attached to Click. After the automatic toggle, programChecked acts only if the
                // item is now checked and programUnchecked only if it is not, so each click runs
                // exactly one of them.
                menuForPrograms.ItemContainerStyle = new Style
                {

                    Setters = 
                    { 
                        new Setter
                        {
                            Property = MenuItem.IsCheckableProperty,
                            Value = true,
                        },
                        new Setter
                        {
                            Property = MenuItem.IsCheckedProperty,
                            Value = new Binding("Header")
                            {
                                Mode = BindingMode.OneWay,
                                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                                Converter = new ProgramStateConverter(),
                                ConverterParameter = loadedPrograms
                            }
                        },
                        new EventSetter
                        {
                            Event = MenuItem.ClickEvent,
                            Handler = new RoutedEventHandler(programChecked)
                        },
                        new EventSetter
                        {
                            Event = MenuItem.ClickEvent,
                            Handler = new RoutedEventHandler(programUnchecked)
                        }
                    }
                };

                
                // The submenu is placed first, then a separator, then the pane container.
                cc.Add(menuForPrograms);
                cc.Add(new Separator());
                cc.Add(dockingContainer);

                viewMenu.ItemsSource = cc;
            }
            menu.Items.Add(viewMenu);

            // Help is a top-level item that opens the help overlay when clicked.
            menu.Items.Add(getHelp());


            // Placed in the grid row given by the caller, which is 0 from createFirstScreen.
            parent.Children.Add(menu);
            menu.SetValue(Grid.RowProperty, row);
        }


        #region Help
        private MenuItem getHelp()
        {
            MenuItem help = new MenuItem();
            help.Header = "Help";
            help.Click += new RoutedEventHandler(openHelp);
            return help;
        }

        private void openHelp(object sender, RoutedEventArgs e)
        {
            // Each click builds a new overlay grid and stores it in helpGrid, which is what
            // hideHelp removes.
            helpGrid = new Grid();
            helpGrid.Visibility = Visibility.Visible;
            helpGrid.Background = Brushes.PapayaWhip;
            // A Z-index of 40 puts the overlay above the other children of workArea.
            Panel.SetZIndex(helpGrid, 40);

            ScrollViewer helpScrollViewer = new ScrollViewer();
            // The margins leave 70 pixels at the top for the icon and 50 at the bottom for the
            // hide arrow.
            helpScrollViewer.Margin = new Thickness(10, 70, 10, 50);
            // Horizontal scrolling is off, so the wrapped text fits the width; vertical scrolling
            // appears only when needed.
            helpScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            helpScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextBox helpTextWindow = new TextBox();
            helpTextWindow.Text = "Here you can change machine's behaviour. For simple objects you don't need to do anything (such as rock - it will simply fall). But usually you will want your machine to do something. Machines communicate via \"signals\" which can be set here. Every machine can effect nearby area and respond to certain impulses in the area. Both can be set independently in the first and the second bookmark on the right side. The next two bookmarks contain lists of numeric and string variables. Further information about variables and programming see Programming rules. \n\nIf you want your machine to accept a signal, you must add its name into the list of accepted signals, set the area of interest and draw a line between the nodes on the left side. Each node represents a state of the machine. Every machine can have one or many states. The lines between them are made from accepted signal in one node into some \"input\" (even in the same node). When you draw such line, you can set machine's behaviour (such as sending some signal, changing design etc.). \n\n The program has to fulfil the following rules: \n\n1, Every instruction belongs to a separate line. \n\n2, Instructions are definitions of conditions and cycles, assignment of value into variable and calls of functions which change the state of the world. \n\n3, Numeric expression is an integer variable, number or their combination connected by operator +, -, *, / or % (modulo). There are also special inbuilt variables thisX, thisY, senderX and senderY, which specify position of active game object or position of the sender of received signal. These variable cannot be assigned to. \n\n4, String expression is either string variable or an expression in quotation marks. String expressions can be concatenated using operator +. It can also contain number, numeric variable or numeric expression in brackets. \n\n5, Logical expression is a comparison of two numeric or string expressions. It can be composed of more expressions joint by 'and' or 'or' operators and negated by '!' operator. There are also special variables 'falling', 'start', 'horizontallyFlipped' and 'verticallyFlipped'. Variable 'falling' states that object in question does not stand on top of another object. Variable 'start' states whether there was another signal accepted during last round. Remaining variables are about flipping where false in both variables means ordinary position of the object. \n\n6, Instructions for changing the state of the world are these: \n\n - destroyYourself() \n\n - setPicture(numeric expression indexOfPicture) \n\n - setSentSignal(string expression nameOfTheSignal) \n\n - unsetSentSignal(string expression nameOfTheSignal) \n\n - move(numeric expression direction, numeric expression power) \n\n - push(numeric expression direction, numeric expression power) \n\n - create(string expression createdObjectID, numeric expression XAxisPosition, numeric expression YAxisPosition, numeric expression directionOfInitialPush, numeric expression powerOfInitialPush) \n\nThese instructions accept only numeric or string expressions, for example setting new sent signal requires writing name of the signal within quotation marks. \n\n Direction is specified in degrees, where 0° means straight right and 90° means straight up. \n\n7, Assignment is in this form: \n\nVariable := expression\n\n 8, Condition contains keyword 'if' succeeded by logical expression and keyword 'then'. After that is a block of code which is executed only if the logical expression in condition is satisfied. That block is ended by 'end' keyword. \n\nThe condition can be followed by another block of code commenced by 'else' keyword and ended by 'end' keyword. This part is executed only when the condition criteria is not met. \n\nif (logical expression) then\n (block of code)\nend \nelse \n(block of code) \nend \n\n9, While cycle consists of 'while' keyword followed by logical expression and another keyword 'do'. The block of code, which will be executed as long as the logical expression is true, is concluded by 'end' keyword. \n\n while (logical expression) do \n(block of code) \nend \n\n Keep in mind that the program is executed between world updates, therefore the following cycle will be infinite or won't be executed at all. \n\nwhile falling do \n(block of code) \nend \n\n10, For cycle consists of 'for' keyword, assignment into numeric variable, 'to' keyword, numeric expression, 'do' keyword, block of code and 'end' keyword. The cycle increases or decreases value of the numeric variable in every iteration by 1. The numeric expression marks the end of For cycle execution. The block of code is executed until the variable reaches value of the expression. \n\nfor (numeric variable := numeric expression) to (numeric expression) do \n(block of code) \nend.";
            helpTextWindow.TextWrapping = TextWrapping.Wrap;
            helpTextWindow.FontSize = 20;
            helpScrollViewer.Content = helpTextWindow;

            Image helpimage = new Image();
            helpimage.Margin = new Thickness(10);
            helpimage.Height = 70;
            helpimage.VerticalAlignment = VerticalAlignment.Top;
            helpimage.HorizontalAlignment = HorizontalAlignment.Center;
            helpimage.Source = new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/Resources/FAQ-icon.png"));

            Image hideHelpImage = new Image();
            hideHelpImage.Margin = new Thickness(40, 0, 0, -25);
            hideHelpImage.MouseDown += new MouseButtonEventHandler(hideHelp);
            hideHelpImage.Height = 60;
            hideHelpImage.Width = 30;
            hideHelpImage.VerticalAlignment = VerticalAlignment.Bottom;
            hideHelpImage.HorizontalAlignment = HorizontalAlignment.Left;
            hideHelpImage.Stretch = Stretch.Fill;
            // The arrow image is turned by 90 degrees about the point (15, 15).
            hideHelpImage.RenderTransform = new RotateTransform(90, 15, 15);
            hideHelpImage.Source = new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/Resources/Stock-Index-Down-icon.png"));

            helpGrid.Children.Add(helpimage);
            helpGrid.Children.Add(helpScrollViewer);
            helpGrid.Children.Add(hideHelpImage);
            workArea.Children.Add(helpGrid);
        }

        private void hideHelp(object sender, MouseButtonEventArgs e)
        {
            // Removes the overlay currently stored in helpGrid.
            workArea.Children.Remove(helpGrid);
        }
        #endregion

        private void sentSigItemCheckedChanged(object sender, RoutedEventArgs e)
        {
            // The same handler serves both events: Checked gives true and Unchecked gives false.
            // The item's DataContext is its sent signal.
            bool valueToSet = e.RoutedEvent.Equals(MenuItem.CheckedEvent);
            (((MenuItem)(sender)).DataContext as SignalGroupWithInitialization).IsInit = valueToSet;
        }

        private void menuInitStateClicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The generated MenuItem's Header is the NodeViewModel it stands for, so that node's
            // Name becomes the initial state.
            this.firstStateName.Value = ((NodeViewModel)menuItem.Header).Name;
            return;
        }

        private void avalonDockItemCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Header is the DockableContent from the filtered pane list; a null Header is ignored.
            DockableContent showingItem = (DockableContent)((MenuItem)sender).Header;
            if (showingItem == null)
                return;

            if (e.RoutedEvent.Equals(MenuItem.CheckedEvent))
            {
                showingItem.Show();
            }
            else
            {
                showingItem.Hide();
            }
            return;
        }

        private void programChecked(object sender, RoutedEventArgs e)
        {
            // Click has already toggled IsChecked, so only an item that is now checked opens the
            // program.
            if (!((MenuItem)sender).IsChecked)
                return;

            ConnectionViewModel sourceConnection = ((MenuItem)sender).Header as ConnectionViewModel;
            if (sourceConnection == null)
                return;

            string connectorName = sourceConnection.SourceConnector.Name;
            string nodeName = sourceConnection.SourceConnector.ParentNode.Name;

            // Reads the stored text for this connection from the diagram and opens or refreshes
            // its window through createProgram.
            object content = this.stateMachineWindow.LoadContent(nodeName, connectorName);
            createProgram(nodeName, connectorName, content);
            return;
        }

        private void programUnchecked(object sender, RoutedEventArgs e)
        {
            // Acts only on an item that the click has just unchecked.
            if (((MenuItem)sender).IsChecked)
                return;

            ConnectionViewModel sourceConnection = ((MenuItem)sender).Header as ConnectionViewModel;
            if (sourceConnection == null)
                return;


            string connectorName = sourceConnection.SourceConnector.Name;
            string nodeName = sourceConnection.SourceConnector.ParentNode.Name;

            // The window is hidden but stays in loadedPrograms, so a later check can show it
            // again. A window must exist for this node and connector, or the lookup throws.
            DockableContent program = loadedPrograms[nodeName][connectorName];
            program.Hide();
        }

        private void programStateChanged(object sender, RoutedEventArgs e)
        {
            // Refreshing regenerates the program items, so ProgramStateConverter runs again for
            // each one.
            this.menuForPrograms.Items.Refresh();
        }
        #endregion

        #region String and Integer variable setter
        private void createVariableSetter<T>(DockablePane parent, ObservableCollection<Variable<T>> source, string title)
        {
            DockableContent content = new DockableContent();
            content.Title = title;

            Grid ret = new Grid();
            {
                // The pane's Name comes from the same counter as the program windows.
                content.Name = this.convertIntToString(this.programID++);

                DataGrid variablesGrid = new DataGrid();
                {
                    variablesGrid.Margin = new Thickness(5, 5, 5, 25);
                    variablesGrid.AutoGenerateColumns = false;
                    // Users can't add rows in the grid itself; new variables come only through the
                    // add controls below it.
                    variablesGrid.CanUserAddRows = false;
                    variablesGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    variablesGrid.RowHeaderWidth = 15;
                    variablesGrid.ItemsSource = source;

                    DataGridTextColumn varName = new DataGridTextColumn();
                    varName.Header = "Name";
                    // The columns bind to Name and InicialValue of Variable<T>.
                    varName.Binding = new Binding("Name");
                    varName.Width = new DataGridLength(100, DataGridLengthUnitType.Auto);
                    varName.MinWidth = 50;
                    variablesGrid.Columns.Add(varName);

                    DataGridTextColumn varContent = new DataGridTextColumn();
                    varContent.Header = "Inicial value";
                    varContent.Binding = new Binding("InicialValue");
                    varContent.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    variablesGrid.Columns.Add(varContent);

                    ret.Children.Add(variablesGrid);
                }

                Image addVariableImage = new Image();
                {
                    addVariableImage.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/Resources/add_icon.png")));
                    addVariableImage.VerticalAlignment = VerticalAlignment.Bottom;
                    addVariableImage.HorizontalAlignment = HorizontalAlignment.Left;
                    addVariableImage.Margin = new Thickness(5, 0, 5, 6);
                    addVariableImage.Width = 15;
                    ret.Children.Add(addVariableImage);
                }

                TextBox variableName = new TextBox();
                {
                    variableName.Name = "addNameTextBox";
                    variableName.VerticalAlignment = VerticalAlignment.Bottom;
                    variableName.HorizontalAlignment = HorizontalAlignment.Left;
                    variableName.Margin = new Thickness(21, 0, 0, 2);
                    variableName.Width = 80;
                    ret.Children.Add(variableName);
                }

                TextBox variableContent = new TextBox();
                {
                    variableContent.Name = "addContentTextBox";
                    variableContent.VerticalAlignment = VerticalAlignment.Bottom;
                    variableContent.HorizontalAlignment = HorizontalAlignment.Stretch;
                    variableContent.Margin = new Thickness(101, 0, 5, 2);
                    ret.Children.Add(variableContent);
                }

                // Tags link the controls: the add image points to the name box, and the name and
                // value boxes point to each other. A handler reached from any of the three can
                // therefore find both boxes.
                addVariableImage.Tag = variableName;
                variableName.Tag = variableContent;
                variableContent.Tag = variableName;

                // Handlers are chosen by T; only int and String get add handlers, and any other T
                // gets none.
                if (typeof(T).Equals(typeof(int)))
                {
                    addVariableImage.MouseDown += this.addIntVarToDataGrid;
                    variableName.KeyDown += this.addIntVarToDataGrid;
                    variableContent.KeyDown += this.addIntVarToDataGrid;
                }

                if (typeof(T).Equals(typeof(String)))
                {
                    addVariableImage.MouseDown += this.addStringVarToDataGrid;
                    variableName.KeyDown += this.addStringVarToDataGrid;
                    variableContent.KeyDown += this.addStringVarToDataGrid;
                }

                // The row rule receives both variable lists, so an edited name can be tested
                // against string and numeric variables together. UpdatedValue runs it after the
                // edit has been written to the row's item.
                VariableNameValidationRule nameConflict = new VariableNameValidationRule(ref stringVariables, ref intVariables);
                nameConflict.ValidationStep = ValidationStep.UpdatedValue;
                variablesGrid.RowValidationRules.Add(nameConflict);

                // Rows that fail validation show an error icon whose tooltip is the first
                // validation error of the enclosing DataGridRow.
                ControlTemplate errorTemplate = new ControlTemplate();
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                image.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/Resources/error_icon.png")));
                image.SetValue(FrameworkElement.MarginProperty, new Thickness(-3));
                image.SetValue(FrameworkElement.WidthProperty, 15.0);
                Binding errorToolTip = new Binding("(Validation.Errors)[0].ErrorContent");
                errorToolTip.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1);
                image.SetBinding(FrameworkElement.ToolTipProperty, errorToolTip);
                errorTemplate.VisualTree = image;
                variablesGrid.RowValidationErrorTemplate = errorTemplate;
            }
            content.Content = ret;
            parent.Items.Add(content);
        }

        private void addStringVarToDataGrid(object sender, MouseButtonEventArgs e)
        {
            // Image click: forwards the image's Tag, which is the name box, with a made-up Return
            // key event, so the key handler does the work.
            addStringVarToDataGrid((sender as FrameworkElement).Tag, new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Return));
        }

        private void addStringVarToDataGrid(object sender, KeyEventArgs e)
        {
            // Only Return adds a variable.
            if (e.Key.Equals(Key.Return))
            {
                TextBox textName;
                TextBox textContent;

                // The sender is told apart by the Name given in createVariableSetter; the other
                // box is reached through the sender's Tag.
                if (((TextBox)sender).Name.Equals("addNameTextBox"))
                {
                    textName = (TextBox)sender;
                    textContent = (TextBox)textName.Tag;
                }
                else
                {
                    textContent = (TextBox)sender;
                    textName = (TextBox)textContent.Tag;
                }

                // The name must be one or more ASCII letters. Digits, underscores, spaces and an
                // empty name all fail.
                if (!System.Text.RegularExpressions.Regex.IsMatch(textName.Text, "^[a-zA-Z]+$"))
                {
                    complain("The name of variable can contain only 'a'-'z' or 'A'-'Z'. It can't be empty.");
                    return;
                }

                // Keywords and built-in variable names are refused next.
                if (!variableNameIsOK(textName.Text))
                {
                    complain("The name of variable can't be " + textName.Text + ". It is keyword in programming language.");
                    return;
                }

                // A name must be unique across both lists, string and numeric.
                foreach (Variable<string> v in stringVariables)
                {
                    if (v.Name.Equals(textName.Text))
                    {
                        complain("This name was already used for another string variable.");
                        return;
                    }
                }

                foreach (Variable<int> v in intVariables)
                {
                    if (v.Name.Equals(textName.Text))
                    {
                        complain("This name was already used for a numeric variable.");
                        return;
                    }
                }

                // The value text is stored as typed. Both boxes keep their text after the variable
                // is added.
                stringVariables.Add(new Variable<string>(textName.Text, textContent.Text));
            }
            return;
        }

        private void addIntVarToDataGrid(object sender, MouseButtonEventArgs e)
        {
            addIntVarToDataGrid((sender as FrameworkElement).Tag, new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Return));
        }

        private void addIntVarToDataGrid(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                TextBox textName;
                TextBox textContent;

                if (((TextBox)sender).Name.Equals("addNameTextBox"))
                {
                    textName = (TextBox)sender;
                    textContent = (TextBox)textName.Tag;
                }
                else
                {
                    textContent = (TextBox)sender;
                    textName = (TextBox)textContent.Tag;
                }

                int contentInt;
                // TryParse leaves 0 when the text is not an int. "12a", an empty box and
                // "3000000000" (beyond the int range) all give 0, and no message is shown.
                int.TryParse(textContent.Text, out contentInt);

                if (!System.Text.RegularExpressions.Regex.IsMatch(textName.Text, "^[a-zA-Z]+$"))
                {
                    complain("The name of variable can contain only 'a'-'z' or 'A'-'Z'. It can't be empty.");
                    return;
                }

                if (!variableNameIsOK(textName.Text))
                {
                    complain("The name of variable can't be " + textName.Text + ". It is keyword in programming language.");
                    return;
                }

                // Same uniqueness check across both lists as for string variables.
                foreach (Variable<string> v in stringVariables)
                {
                    if (v.Name.Equals(textName.Text))
                    {
                        complain("This name was already used for a string variable.");
                        return;
                    }
                }

                foreach (Variable<int> v in intVariables)
                {
                    if (v.Name.Equals(textName.Text))
                    {
                        complain("This name was already used for another numeric variable.");
                        return;
                    }
                }

                intVariables.Add(new Variable<int>(textName.Text, contentInt));
            }
            return;
        }

        private bool variableNameIsOK(string name)
        {
            // Case-sensitive comparison against 18 reserved words: the language's keywords and the
            // built-in variables listed in the help text. "While" or "Falling" would pass.
            if (name.Equals("while") || name.Equals("for") || name.Equals("if") || name.Equals("else") || name.Equals("and") || name.Equals("or") || name.Equals("do") || name.Equals("then") || name.Equals("to") || name.Equals("end") || name.Equals("thisX") || name.Equals("thisY") || name.Equals("senderX") || name.Equals("senderY") || name.Equals("falling") || name.Equals("start") || name.Equals("verticallyFlipped") || name.Equals("horizontallyFlipped"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region List boxes
        /// <summary>
        /// Creates DataTemplate for ListBoxes which makes buttons for removing and setting position and color items.
        /// </summary>
        private DataTemplate createListBoxDataTemplate(removeSignalDelegate removeSignal)
        {
            DataTemplate ret = new DataTemplate();

            // Each row is a horizontal StackPanel of the remove, location and colour images
            // followed by the name.
            FrameworkElementFactory background = new FrameworkElementFactory(typeof(StackPanel));
            background.Name = "background";
            background.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory removeSignalImage = new FrameworkElementFactory(typeof(Image));
            removeSignalImage.Name = "removeItemImage";
            removeSignalImage.SetValue(FrameworkElement.WidthProperty, 15.0);
            removeSignalImage.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            removeSignalImage.SetValue(FrameworkElement.ToolTipProperty, "Remove signal");
            removeSignalImage.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/resources/remove_icon.png")));
            // The delegate passed in becomes the remove image's MouseDown handler.
            removeSignalImage.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(removeSignal));
            background.AppendChild(removeSignalImage);

            FrameworkElementFactory locationSignalImage = new FrameworkElementFactory(typeof(Image));
            locationSignalImage.Name = "locationImage";
            locationSignalImage.SetValue(FrameworkElement.WidthProperty, 15.0);
            locationSignalImage.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            locationSignalImage.SetValue(FrameworkElement.ToolTipProperty, "Set signal location");
            locationSignalImage.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/resources/location_icon.png")));
            locationSignalImage.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(setSignalLocation));
            // The location image's DataContext is bound two-way to the item's SignalValues, so it
            // holds the shape array that the location and colour handlers read.
            Binding locationBinding = new Binding("SignalValues");
            locationBinding.Mode = BindingMode.TwoWay;
            locationSignalImage.SetBinding(FrameworkElement.DataContextProperty, locationBinding);
            background.AppendChild(locationSignalImage);

            FrameworkElementFactory colorSignalImage = new FrameworkElementFactory(typeof(Image));
            colorSignalImage.Name = "signalColorImage";
            colorSignalImage.SetValue(FrameworkElement.WidthProperty, 15.0);
            colorSignalImage.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            colorSignalImage.SetValue(FrameworkElement.ToolTipProperty, "Set signal color");
            colorSignalImage.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/SignalPatternEditor;component/resources/paint_icon.png")));
            colorSignalImage.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(setSignalColor));
            background.AppendChild(colorSignalImage);

            FrameworkElementFactory contentSignalText = new FrameworkElementFactory(typeof(TextBlock));
            contentSignalText.Name = "content";
            contentSignalText.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
            // The text shows the item's Name.
            contentSignalText.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            background.AppendChild(contentSignalText);

            ret.VisualTree = background;
            return ret;
        }
        #endregion
        #region Add new node
        /// <summary>
        /// Adds a new node to the state machine.
        /// </summary>
        void createNode_Click(object sender, RoutedEventArgs e)
        {
            // New nodes are created at the point (0, 0).
            this.stateMachineWindow.CreateNode(new Point(), false);
        }
        #endregion
        #region Program GUI creation
        /// <summary>
        /// Program window's error parameters.
        /// </summary>
        private void createProgramErrorGui()
        {
            TextBox result = new TextBox();
            // Read-only text box that loadErrors fills with the checker's message.
            result.IsReadOnly = true;
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.VerticalAlignment = VerticalAlignment.Stretch;
            result.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            result.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            result.Margin = new Thickness(10, 10, 10, 10);

            // The Name "error" is what dockableContentFilter uses to leave this pane out of the
            // View menu.
            error.Name = "error";
            // "Errors" is the default title, restored when the connector that the pane reported on
            // is removed.
            error.Title = "Errors";
            error.Content = result;
            (error.Content as TextBox).Width = error.Width;
            (error.Content as TextBox).Height = error.Height;
        }

        /// <summary>
        /// Program windows GUI creation.
        /// </summary>
        internal void createProgramGui(string nodeName, string connectorName, bool load)
        {
            // Two rows: the text fills row 0, and row 1 is 30 pixels high for the Save button.
            Grid content = new Grid();
            content.RowDefinitions.Add(new RowDefinition());
            content.RowDefinitions.Add(new RowDefinition());
            content.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            content.RowDefinitions[1].Height = new GridLength(30, GridUnitType.Pixel);

            // The program TextBox is the Grid's first child, which createProgram and loadProgram
            // read as Children[0].
            TextBox programText = new TextBox();
            programText.HorizontalAlignment = HorizontalAlignment.Stretch;
            programText.VerticalAlignment = VerticalAlignment.Stretch;
            programText.Margin = new Thickness(10, 10, 10, 0);
            // AcceptsReturn lets the user type line breaks; the help text requires each
            // instruction on its own line.
            programText.AcceptsReturn = true;
            programText.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            programText.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Each edit restarts the check timer.
            programText.TextChanged += setCheckinProgram;
            content.Children.Add(programText);

            Button saveProgram = new Button();
            saveProgram.Content = "Save";
            saveProgram.HorizontalAlignment = HorizontalAlignment.Left;
            saveProgram.VerticalAlignment = VerticalAlignment.Bottom;
            saveProgram.Margin = new Thickness(10, 5, 5, 5);
            // The Save button's Tag is the text box, which programSave uses to find the text and,
            // through its parents, the window title.
            saveProgram.Tag = programText;
            saveProgram.Click += new RoutedEventHandler(programSave);
            content.Children.Add(saveProgram);
            programText.SetValue(Grid.RowProperty, 0);
            saveProgram.SetValue(Grid.RowProperty, 1);

            DockableContent program = new DockableContent();
            program.Name = this.convertIntToString(this.programID++);
            // This title format is parsed by programSave and loadErrors and matched by the menu
            // filters and the rename handlers.
            program.Title = "Program of " + nodeName + " -> " + connectorName;
            program.Content = content;
            (program.Content as Grid).Width = program.Width;
            (program.Content as Grid).Height = program.Height;
            // State changes refresh the Programs menu, so its check marks follow the window.
            program.StateChanged += programStateChanged;

            // The inner dictionary for nodeName must already exist; the callers add it.
            // Dictionary.Add throws if the connector is already registered.
            this.loadedPrograms[nodeName].Add(connectorName, program);
            this.programPane.Items.Add(program);
            // The window is added hidden. When load is true, loadErrors shows and activates it at
            // once.
            program.Hide();

            if (load)
            {
                loadErrors(programText, nodeName, connectorName);
            }

            return;
        }
        #endregion


        private string convertIntToString(int toString)
        {
            // Writes the digits least significant first, one letter per digit, so the result holds
            // only letters and is accepted as a WPF Name, which can't start with a digit. For 12
            // the loop appends 't' for 2 and then 'o' for 1, giving "to". For 0 the do-while still
            // runs once and gives "z".
            StringBuilder sb = new StringBuilder();
            int digit;
            do
            {
                digit = toString % 10;
                toString /= 10;
                sb.Append(convertNumberToChar(digit));
            }
            while (toString != 0);
            return sb.ToString();
        }

        private char convertNumberToChar(int toChar)
        {
            // Maps each decimal digit to a different letter. 'd' is returned for any value outside
            // 0 to 9, which is what a negative input yields, since % keeps the sign.
            switch (toChar)
            {
                case 0:
                    return 'z';
                case 1:
                    return 'o';
                case 2:
                    return 't';
                case 3:
                    return 'h';
                case 4:
                    return 'f';
                case 5:
                    return 'i';
                case 6:
                    return 's';
                case 7:
                    return 'e';
                case 8:
                    return 'g';
                case 9:
                    return 'n';
                default:
                    return 'd';
            }
        }

        #region load/save
        protected override string save()
        {
            // The logic is built with the episode "signalPattern". Exceptions from returnMT
            // propagate, because the call is outside the try.
            MachineLogicWrapper logic = this.returnMT("signalPattern");

            // The file is named after the machine's Guid and is overwritten if it exists
            // (FileMode.Create). The stream is opened before the try, so a failure to open it
            // propagates instead of returning null.
            Stream stream = new FileStream(EditorDefinition.EditorManager.pathToSaveMachines + "\\signalPattern\\" + id + ".logic", FileMode.Create);
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            try
            {
                // BinaryFormatter writes the whole object graph reachable from logic, including
                // the wrappers of additional parts.
                formatter.Serialize(stream, logic);
                // On success the folder, not the file path, is returned.
                return EditorDefinition.EditorManager.pathToSaveMachines + "\\signalPattern\\";
            }
            catch
            {
                // Any exception while serializing is reported as null.
                return null;
            }
            finally
            {
                // The stream is closed on both paths.
                stream.Close();
            }
        }

        /// <summary>
        /// Builds the serializable form. States, signals and initial sent signals are identified by
        /// index: a state by its position in the diagram's Nodes, an accepted signal by its
        /// position in acceptedSignals (-1 for "no signal"), and a sent signal by its position in
        /// sentSignals. load relies on rebuilding that same order.
        /// </summary>
        public override MachineLogicWrapper returnMT(string episode)
        {
            UIElement drivedMachine = (UIElement)this.baseMachine.Visual;

            SignalLogicWrapper ret = new SignalLogicWrapper();


            ret.MachineID = this.id;
            ret.AbstrackMachineID = this.editedMachine.ID;
            ret.Episode = episode;

            // Each additional part's editor contributes its own wrapper for the same episode.
            ret.AdditionalParts = new MachineLogicWrapper[this.editorsOfAdditionalParts.Length];
            for (int i = 0; i < this.editorsOfAdditionalParts.Length; i++)
            {
                ret.AdditionalParts[i] = this.editorsOfAdditionalParts[i].returnMT(episode);
            }

            // Both variable lists are copied into arrays.
            ret.StringVars = stringVariables.ToArray();
            ret.IntVars = intVariables.ToArray();

            // Each accepted signal keeps its name and a pattern with one SignalPart per shape.
            // Every part holds the shape and brush converted to GraphicIO types, together with the
            // rotation center and angle returned by shapeTranslation.
            ret.AcceptedSignals = new RealSignal[this.acceptedSignals.Count];
            for (int i = 0; i < this.acceptedSignals.Count; i++)
            {
                ret.AcceptedSignals[i] = new RealSignal(this.acceptedSignals[i].Name);

                SignalPattern realPattern = new SignalPattern();

                SignalShape[] localShapes = this.acceptedSignals[i].SignalValues;
                realPattern.SimplePartsOfSignal = new SignalPart[localShapes.Length];
                for (int j = 0; j < this.acceptedSignals[i].SignalValues.Length; j++)
                {
                    SignalShape shapeContainer = localShapes[j];
                    Point pointContainer;
                    double angleContainer;

                    realPattern.SimplePartsOfSignal[j] = new SignalPart(this.shapeTranslation(shapeContainer.shape, out pointContainer, out angleContainer), this.colorTranslation(shapeContainer.realColor), pointContainer, angleContainer);
                }
                ret.AcceptedSignals[i].Definition = realPattern;
            }

            // Sent signals are converted in the same way.
            ret.SentSignals = new RealSignal[this.sentSignals.Count];
            for (int i = 0; i < this.sentSignals.Count; i++)
            {
                ret.SentSignals[i] = new RealSignal(this.sentSignals[i].Name);

                SignalPattern realPattern = new SignalPattern();

                SignalShape[] localShapes = this.sentSignals[i].SignalValues;
                realPattern.SimplePartsOfSignal = new SignalPart[localShapes.Length];
                for (int j = 0; j < this.sentSignals[i].SignalValues.Length; j++)
                {
                    SignalShape shapeContainer = localShapes[j];
                    Point pointContainer;
                    double angleContainer;

                    realPattern.SimplePartsOfSignal[j] = new SignalPart(this.shapeTranslation(shapeContainer.shape, out pointContainer, out angleContainer), this.colorTranslation(shapeContainer.realColor), pointContainer, angleContainer);
                }
                ret.SentSignals[i].Definition = realPattern;
            }

            // One State per diagram node, in node order.
            ret.Program = new State[this.stateMachineWindow.ViewModel.network.Nodes.Count];
            for (int i = 0; i < this.stateMachineWindow.ViewModel.network.Nodes.Count; i++)
            {
                NodeViewModel node = this.stateMachineWindow.ViewModel.network.Nodes[i];
                ret.Program[i] = new State(node.Name);
                if (!this.loadedPrograms.ContainsKey(node.Name))
                {
                    // A node without program windows gets an empty signal list.
                    ret.Program[i].AcceptedSignals = new SignalCode[0];
                }
                else
                {
                    // The array is sized by the number of program windows the node has. It is
                    // filled in out-connector order, skipping connectors that have no window.
                    ret.Program[i].AcceptedSignals = new SignalCode[this.loadedPrograms[node.Name].Count];
                    int j = 0;
                    foreach (ConnectorViewModel outConnector in node.OutputConnectors)
                    {
                        if (this.loadedPrograms[node.Name].Keys.Contains(outConnector.Name))
                        {
                            ret.Program[i].AcceptedSignals[j] = new SignalCode();
                            // Code is the text the diagram stores for the connection, read through
                            // LoadContent.
                            ret.Program[i].AcceptedSignals[j].Code = this.stateMachineWindow.LoadContent(node.Name, outConnector.Name) as string;
                            // The signal is stored as its index in acceptedSignals; "no signal"
                            // becomes -1.
                            ret.Program[i].AcceptedSignals[j].SignalID = this.acceptedSignalToIntTransformation(outConnector.Name);
                            // The target state is the index of the node that owns the destination
                            // connector of this connector's first attached connection.
                            ret.Program[i].AcceptedSignals[j].NumberOfStateToSet = this.getStateNumber(outConnector.AttachedConnections[0].DestConnector.ParentNode);
                            j++;
                        }
                    }
                }
            }

            // The initial state is stored as an index found by name; getStateNumber throws if the
            // name matches no node.
            ret.FirstSate = this.getStateNumber(this.firstStateName.Value);

            // initial sent signals
            List<int> initList = new List<int>();
            // For example, sent signals a (initial), b and c (initial) give InitSentSignals [0,
            // 2].
            for (int i = 0; i < this.sentSignals.Count; i++)
            {
                if (this.sentSignals[i].IsInit)
                    initList.Add(i);
            }
            ret.InitSentSignals = initList.ToArray();

            return ret;
        }

        public override GraphicIO.IOGrafic returnGMT()
        {
            // No graphic is produced; callers get null.
            return null;
        }

        /// <summary>
        /// Restores a SignalLogicWrapper in dependency order: variables, accepted signals (each
        /// also added as a diagram output), sent signals, then nodes and their connections, the
        /// initial state and finally the initial sent signals. Other wrapper types skip all of this
        /// but still set the id and load the additional parts.
        /// </summary>
        public override void load(IOGrafic graphic, MachineLogicWrapper MT)
        {
            if (MT is SignalLogicWrapper)
            {
                UIElement drivedMachine = (UIElement)this.baseMachine.Visual;

                // Loaded items are appended to whatever the lists already hold.
                foreach (Variable<string> item in ((SignalLogicWrapper)MT).StringVars)
                {
                    this.stringVariables.Add(item);
                }

                foreach (Variable<int> item in ((SignalLogicWrapper)MT).IntVars)
                {
                    this.intVariables.Add(item);
                }

                foreach (RealSignal signal in ((SignalLogicWrapper)MT).AcceptedSignals)
                {
                    // Each SignalPart becomes a SignalShape numbered by its position, with its WPF
                    // shape and brush rebuilt through the reverse translations.
                    SignalGroup group = new SignalGroup(signal.Name);
                    group.SignalValues = new SignalShape[signal.Definition.SimplePartsOfSignal.Length];

                    for (int i = 0; i < signal.Definition.SimplePartsOfSignal.Length; i++)
                    {
                        SignalPart currentPart = signal.Definition.SimplePartsOfSignal[i];
                        SignalShape shape = new SignalShape(i);
                        shape.shape = this.shapeTranslation(currentPart.Visible, currentPart.RotationCenter, currentPart.Angle);
                        shape.realColor = this.colorTranslation(currentPart.VisibleColor);
                        group.SignalValues[i] = shape;
                    }
                    this.acceptedSignals.Add(group);
                    // Accepted signals must be in place before the states are restored, because
                    // intToAcceptedSignalTransformation looks their names up in acceptedSignals
                    // and the connection loop below searches the nodes' out-connectors by name.
                    this.stateMachineWindow.addOutput(signal.Name);
                }

                foreach (RealSignal signal in ((SignalLogicWrapper)MT).SentSignals)
                {
                    // Sent signals start as non-initial; the InitSentSignals indices at the end
                    // set the flag.
                    SignalGroupWithInitialization group = new SignalGroupWithInitialization(signal.Name, false);
                    group.SignalValues = new SignalShape[signal.Definition.SimplePartsOfSignal.Length];

                    for (int i = 0; i < signal.Definition.SimplePartsOfSignal.Length; i++)
                    {
                        SignalPart currentPart = signal.Definition.SimplePartsOfSignal[i];
                        SignalShape shape = new SignalShape(i);
                        shape.shape = this.shapeTranslation(currentPart.Visible, currentPart.RotationCenter, currentPart.Angle);
                        shape.realColor = this.colorTranslation(currentPart.VisibleColor);
                        group.SignalValues[i] = shape;
                    }
                    this.sentSignals.Add(group);
                }

                // The first created node is placed at (100, 60).
                Point createPoint = new Point(100, 60);
                foreach (State state in ((SignalLogicWrapper)MT).Program)
                {
                    this.stateMachineWindow.CreateNode(state.Name, createPoint, false);
                    // Nodes are spread out in a step pattern. From (100,60) the next point is
                    // (200,60), then (300,160), then (100,260).
                    createPoint.X = createPoint.X % 300 + 100;
                    createPoint.Y = createPoint.Y + createPoint.X % 200;
                }

                // Removes the first node, which was in the diagram before the states were created,
                // so that Nodes[stateID] below is the node created for Program[stateID].
                this.stateMachineWindow.ViewModel.Network.Nodes.RemoveAt(0);
                for (int stateID = 0; stateID < ((SignalLogicWrapper)MT).Program.Length; stateID++)
                {
                    State state = ((SignalLogicWrapper)MT).Program[stateID];
                    NodeViewModel node = this.stateMachineWindow.ViewModel.Network.Nodes[stateID];
                    // Codes are restored in saved order. signalID here is the position within the
                    // state, not the accepted-signal index.
                    for (int signalID = 0; signalID < state.AcceptedSignals.Length; signalID++)
                    {
                        SignalCode signal = state.AcceptedSignals[signalID];
                        // -1 resolves to "no signal".
                        string signalName = this.intToAcceptedSignalTransformation(signal.SignalID);
                        NodeViewModel nodeToSet = this.stateMachineWindow.ViewModel.Network.Nodes[signal.NumberOfStateToSet];

                        // Finds the out-connector with that name; if none matches, oldID stays 0.
                        int oldID = 0;
                        for (int pom = 0; pom < node.OutputConnectors.Count; pom++)
                        {
                            if (node.OutputConnectors[pom].Name.Equals(signalName))
                            {
                                oldID = pom;
                                break;
                            }
                        }

                        // Moves the connector to position signalID, so the connectors with
                        // programs regain the order in which returnMT wrote them. If the connector
                        // for the state's first code sits at index 2, Move(2, 0) places it first.
                        node.OutputConnectors.Move(oldID, signalID);
                        // The connection is built the way a user drag would be: it is started on
                        // the out-connector, given the code as content, and completed on the first
                        // input connector of the target node.
                        ConnectionViewModel newConnection = this.stateMachineWindow.ViewModel.ConnectionDragStarted(node.OutputConnectors[signalID], new Point());
                        newConnection.Content = signal.Code;
                        this.stateMachineWindow.ViewModel.ConnectionDragCompleted(newConnection, node.OutputConnectors[signalID], nodeToSet.InputConnectors[0]);
                        // Opens and checks a program window that shows the loaded code.
                        this.loadProgram(node.Name, node.OutputConnectors[signalID].Name, signal.Code);
                    }
                }
                // The initial state is resolved by index once all nodes exist.
                this.firstStateName.Value = this.getStateName(((SignalLogicWrapper)MT).FirstSate);

                // initial sent signals
                for (int i = 0; i < ((SignalLogicWrapper)MT).InitSentSignals.Length; i++)
                {
                    // Each stored index marks the sent signal at that position as initial.
                    this.sentSignals[((SignalLogicWrapper)MT).InitSentSignals[i]].IsInit = true;
                }
            }

            // The editor keeps the loaded id, so a later save writes to the same file name.
            this.id = MT.MachineID;
            // Without additional parts, the editor list is emptied. Otherwise each existing editor
            // loads the part at the same index, so editorsOfAdditionalParts must already hold at
            // least as many editors as there are parts.
            if (MT.AdditionalParts == null)
            {
                this.editorsOfAdditionalParts = new IEditor[0];
            }
            else
            {
                for (int i = 0; i < MT.AdditionalParts.Length; i++)
                {
                    this.editorsOfAdditionalParts[i].load(null, MT.AdditionalParts[i]);
                }
            }
            return;
        }

        private int getStateNumber(string nodeName)
        {
            // Linear search by name over the network's nodes. The first match wins, and an unknown
            // name throws.
            for (int i = 0; i < this.stateMachineWindow.ViewModel.network.Nodes.Count; i++)
            {
                if (this.stateMachineWindow.ViewModel.network.Nodes[i].Name.Equals(nodeName))
                    return i;
            }
            throw new Exception("Node name not found.");
        }

        private int getStateNumber(NodeViewModel node)
        {
            // The same search by node instance, used for the targets of connections.
            for (int i = 0; i < this.stateMachineWindow.ViewModel.network.Nodes.Count; i++)
            {
                if (this.stateMachineWindow.ViewModel.network.Nodes[i].Equals(node))
                    return i;
            }
            throw new Exception("Node name not found.");
        }

        private string getStateName(int stateID)
        {
            // stateID must be a valid index into Nodes, or the indexer throws.
            return this.stateMachineWindow.ViewModel.network.Nodes[stateID].Name;
        }

        private int acceptedSignalToIntTransformation(string signalName)
        {
            // Returns the position in acceptedSignals. "no signal" maps to -1 when it is not in
            // the list, and any other unknown name throws.
            for (int i = 0; i < this.acceptedSignals.Count; i++)
            {
                if (this.acceptedSignals[i].Name.Equals(signalName))
                    return i;
            }
            if (signalName.Equals("no signal"))
                return -1;
            throw new Exception("Signal name not found.");
        }

        private string intToAcceptedSignalTransformation(int signalID)
        {
            // Inverse of acceptedSignalToIntTransformation: -1 gives "no signal", 0 to Count - 1
            // index the list, and any other value throws.
            if (signalID == -1)
                return "no signal";
            if (signalID >= 0 && signalID < this.acceptedSignals.Count)
                return this.acceptedSignals[signalID].Name;
            throw new Exception("Signal not found.");
        }

        private GraphicIO.Shape shapeTranslation(System.Windows.Shapes.Shape pattern, out Point rotationCenter, out double angle)
        {
            // A missing shape gives null, with angle 0 and center (0, 0).
            if (pattern == null)
            {
                angle = 0;
                rotationCenter = new Point();
                return null;
            }

            // RenderTransform is cast to RotateTransform, so every shape handled here must carry
            // one; its center and angle are returned through the out parameters.
            RotateTransform rt = (RotateTransform)pattern.RenderTransform;
            rotationCenter = new Point(rt.CenterX, rt.CenterY);
            angle = rt.Angle;

            // Positions are stored relative to the location setter's center: left is the shape's
            // canvas top-left minus that center.
            Point center = signalSetterWindow.getCenter();
            Point left = new Point(
                System.Windows.Controls.Canvas.GetLeft(pattern) - center.X,
                System.Windows.Controls.Canvas.GetTop(pattern) - center.Y);

            if (pattern is System.Windows.Shapes.Rectangle)
            {
                RectShape ret = new RectShape(pattern.Width, pattern.Height);
                for (int i = 0; i < ret.Vertices.Count; i++)
                {
                    // Each RectShape vertex is shifted by the top-left offset plus half the size.
                    // With canvas position (110, 60), setter center (100, 50) and size 40 by 20,
                    // left is (10, 10) and every vertex moves by (30, 20).
                    Point pom = ret.Vertices[i];
                    ret.Vertices[i] = new Point(
                        pom.X + left.X + pattern.Width / 2,
                        pom.Y + left.Y + pattern.Height / 2);
                }
                return ret;
            }

            if (pattern is System.Windows.Shapes.Ellipse)
            {
                // An ellipse is stored by its center, which is the top-left offset plus half the
                // size, and by its width and height.
                return new EllipseShape(
                    new Point(left.X + pattern.Width / 2, left.Y + pattern.Height / 2),
                    pattern.Width, pattern.Height);
            }

            if (pattern is System.Windows.Shapes.Path)
            {
                // A Path is stored as a semicircle whose center is the middle of the bottom edge,
                // so the full height is added. This matches the reverse translation, which draws
                // the arc from (0, Height) to (Width, Height).
                return new SemiCircleShape(
                    new Point(left.X + pattern.Width / 2, left.Y + pattern.Height),
                    pattern.Width, pattern.Height);
            }

            if (pattern is System.Windows.Shapes.Polygon)
            {
                // Polygon points, which are local to the shape, are shifted by the same offset.
                Point[] vertices = new Point[((Polygon)pattern).Points.Count];
                for (int i = 0; i < ((Polygon)pattern).Points.Count; i++)
                {
                    Point pom = ((Polygon)pattern).Points[i];
                    vertices[i] = new Point(left.X + pom.X, left.Y + pom.Y);
                }
                return new PolygonShape(vertices);
            }

            if (pattern is System.Windows.Shapes.Line)
            {
                // Line endpoints, which are local to the shape, are shifted by the offset. The Tag
                // must hold a PointsInInfinity value, or the cast throws.
                System.Windows.Shapes.Line line = (System.Windows.Shapes.Line)pattern;
                int pointsInInfinity = 0;
                // Each PointsInInfinity value is stored as its count of ends at infinity, 0, 1 or
                // 2; the reverse mapping in shapeTranslation maps any other value to two.
                switch ((PointsInInfinity)pattern.Tag)
                {
                    case PointsInInfinity.none:
                        pointsInInfinity = 0;
                        break;
                    case PointsInInfinity.one:
                        pointsInInfinity = 1;
                        break;
                    case PointsInInfinity.two:
                        pointsInInfinity = 2;
                        break;
                }
                return new LineShape2(
                    new Point(left.X + line.X1, left.Y + line.Y1), new Point(left.X + line.X2, left.Y + line.Y2),
                    line.StrokeThickness, pointsInInfinity);
            }
            // Any other shape type gives null.
            return null;
        }

        private System.Windows.Shapes.Shape shapeTranslation(GraphicIO.Shape pattern, Point rotationCenter, double angle)
        {
            // Every rebuilt shape gets the setter's brush, half opacity and a RotateTransform with
            // the saved angle and center. It is placed on the canvas at the setter's center plus
            // the stored offset.
            Point center = signalSetterWindow.getCenter();

            if (pattern is GraphicIO.RectShape)
            {
                // Width comes from vertices 0 and 1, height from vertices 1 and 2, and the center
                // is their midpoint; the canvas position is that center minus half the size.
                // Vertices (10, 0), (50, 0), (50, 20) give size 40 by 20 and center (30, 10), and
                // with setter center (100, 50) the canvas position is (110, 50).
                Point origin = ((GraphicIO.RectShape)pattern).Vertices[0];
                Point shapeCenter = new Point(
                    (origin.X + ((GraphicIO.RectShape)pattern).Vertices[1].X) / 2,
                    (((GraphicIO.RectShape)pattern).Vertices[1].Y + ((GraphicIO.RectShape)pattern).Vertices[2].Y) / 2);
                System.Windows.Shapes.Rectangle ps = new System.Windows.Shapes.Rectangle();
                ps.Fill = LocationSetter.SignalShape.getShapeBrush(ps);
                ps.Opacity = 0.5;
                ps.RenderTransform = new RotateTransform(angle, rotationCenter.X, rotationCenter.Y);
                ps.Width = Math.Abs(((GraphicIO.RectShape)pattern).Vertices[0].X - ((GraphicIO.RectShape)pattern).Vertices[1].X);
                ps.Height = Math.Abs(((GraphicIO.RectShape)pattern).Vertices[1].Y - ((GraphicIO.RectShape)pattern).Vertices[2].Y);
                System.Windows.Controls.Canvas.SetLeft(ps, center.X + shapeCenter.X - ps.Width / 2);
                System.Windows.Controls.Canvas.SetTop(ps, center.Y + shapeCenter.Y - ps.Height / 2);
                return ps;
            }

            if (pattern is GraphicIO.PolygonShape)
            {
                System.Windows.Shapes.Polygon ps = new System.Windows.Shapes.Polygon();
                ps.Fill = LocationSetter.SignalShape.getShapeBrush(ps);
                ps.Opacity = 0.5;
                ps.RenderTransform = new RotateTransform(angle, rotationCenter.X, rotationCenter.Y);
                // The polygon's points are made relative to origin, its size runs from origin to
                // maxCorner, and its canvas position is the setter's center plus origin.
                Point origin = MinMax.min(((GraphicIO.PolygonShape)pattern).Vertices);
                Point maxCorner = MinMax.max(((GraphicIO.PolygonShape)pattern).Vertices);
                foreach (Point item in ((GraphicIO.PolygonShape)pattern).Vertices)
                {
                    ps.Points.Add(new Point(
                        item.X - origin.X,
                        item.Y - origin.Y));
                }
                ps.Width = maxCorner.X - origin.X;
                ps.Height = maxCorner.Y - origin.Y;
                System.Windows.Controls.Canvas.SetLeft(ps, center.X + origin.X);
                System.Windows.Controls.Canvas.SetTop(ps, center.Y + origin.Y);
                return ps;
            }

            if (pattern is GraphicIO.EllipseShape)
            {
                // The ellipse is placed so that its stored center falls at the middle of the
                // shape.
                Point shapeCenter = ((GraphicIO.EllipseShape)pattern).Center;
                System.Windows.Shapes.Ellipse ps = new System.Windows.Shapes.Ellipse();
                ps.Fill = LocationSetter.SignalShape.getShapeBrush(ps);
                ps.Opacity = 0.5;
                ps.RenderTransform = new RotateTransform(angle, rotationCenter.X, rotationCenter.Y);
                ps.Width = ((GraphicIO.EllipseShape)pattern).Width;
                ps.Height = ((GraphicIO.EllipseShape)pattern).Height;
                System.Windows.Controls.Canvas.SetLeft(ps, center.X + shapeCenter.X - ps.Width / 2);
                System.Windows.Controls.Canvas.SetTop(ps, center.Y + shapeCenter.Y - ps.Height / 2);
                return ps;
            }

            if (pattern is GraphicIO.SemiCircleShape)
            {
                Point shapeCenter = ((GraphicIO.SemiCircleShape)pattern).Center;
                System.Windows.Shapes.Path ps = new System.Windows.Shapes.Path();
                ps.Fill = LocationSetter.SignalShape.getShapeBrush(ps);
                ps.Opacity = 0.5;
                ps.RenderTransform = new RotateTransform(angle, rotationCenter.X, rotationCenter.Y);
                ps.Width = ((GraphicIO.SemiCircleShape)pattern).Width;
                ps.Height = ((GraphicIO.SemiCircleShape)pattern).Height;
                System.Windows.Controls.Canvas.SetLeft(ps, center.X + shapeCenter.X - ps.Width / 2);
                // Top is the center's Y minus the full height, because the stored center is the
                // middle of the bottom edge.
                System.Windows.Controls.Canvas.SetTop(ps, center.Y + shapeCenter.Y - ps.Height);
                PathFigure pathFigure = new PathFigure();
                pathFigure.StartPoint = new Point(0, ps.Height);
                // The arc runs from bottom-left to bottom-right with radii Width/2 and Height.
                // Drawn clockwise, it traces the upper half of an ellipse, and the line back to
                // the start is not stroked.
                pathFigure.Segments.Add(new ArcSegment(new Point(ps.Width, ps.Height), new Size(ps.Width / 2, ps.Height), 0, false, SweepDirection.Clockwise, false));
                pathFigure.Segments.Add(new LineSegment(new Point(0, ps.Height), false));
                PathGeometry pathGeometry = new PathGeometry();
                pathGeometry.Figures.Add(pathFigure);
                ps.Data = pathGeometry;
                return ps;
            }

            if (pattern is GraphicIO.LineShape2)
            {
                System.Windows.Shapes.Line ps = new System.Windows.Shapes.Line();
                ps.Stroke = LocationSetter.SignalShape.getShapeBrush(ps);
                ps.Opacity = 0.5;
                ps.StrokeThickness = ((GraphicIO.LineShape2)pattern).Width;
                ps.RenderTransform = new RotateTransform(angle, rotationCenter.X, rotationCenter.Y);
                // The pad from LineMath is computed from the endpoints' horizontal and vertical
                // spans and scaled by the stroke width. It widens the line's box on each side.
                Point pom = GeneralTools.LineMath.getStrokeThicknessTranslation(Math.Abs(((GraphicIO.LineShape2)pattern).First.X - ((GraphicIO.LineShape2)pattern).Second.X), Math.Abs(((GraphicIO.LineShape2)pattern).First.Y - ((GraphicIO.LineShape2)pattern).Second.Y));
                pom.X *= ((GraphicIO.LineShape2)pattern).Width;
                pom.Y *= ((GraphicIO.LineShape2)pattern).Width;
                Point left = new Point(
                    Math.Min(((GraphicIO.LineShape2)pattern).First.X, ((GraphicIO.LineShape2)pattern).Second.X) - pom.X,
                    Math.Min(((GraphicIO.LineShape2)pattern).First.Y, ((GraphicIO.LineShape2)pattern).Second.Y) - pom.Y);
                // The endpoints become local to the padded top-left corner, the size is the span
                // plus the pad on both sides, and the corner is placed relative to the setter's
                // center.
                ps.X1 = ((GraphicIO.LineShape2)pattern).First.X - left.X;
                ps.Y1 = ((GraphicIO.LineShape2)pattern).First.Y - left.Y;
                ps.X2 = ((GraphicIO.LineShape2)pattern).Second.X - left.X;
                ps.Y2 = ((GraphicIO.LineShape2)pattern).Second.Y - left.Y;
                ps.Width = Math.Abs(ps.X1 - ps.X2) + 2 * pom.X;
                ps.Height = Math.Abs(ps.Y1 - ps.Y2) + 2 * pom.Y;
                System.Windows.Controls.Canvas.SetLeft(ps, center.X + left.X);
                System.Windows.Controls.Canvas.SetTop(ps, center.Y + left.Y);
                // Stored counts 0 and 1 map to none and one; any other value maps to two.
                if (((GraphicIO.LineShape2)pattern).PointsInInfinity == 0)
                {
                    ps.Tag = LocationSetter.PointsInInfinity.none;
                }
                else if (((GraphicIO.LineShape2)pattern).PointsInInfinity == 1)
                {
                    ps.Tag = LocationSetter.PointsInInfinity.one;
                }
                else
                {
                    ps.Tag = LocationSetter.PointsInInfinity.two;
                }
                return ps;
            }
            return null;
        }

        private GraphicIO.Paint colorTranslation(System.Windows.Media.Brush pattern)
        {
            // A missing brush is stored as a solid paint whose four components are all 0, and the
            // reverse translation turns that back into null.
            if (pattern == null)
            {
                return new GraphicIO.SolidColorPaint(0, 0, 0, 0);
            }

            if (pattern is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.Color color = ((SolidColorBrush)pattern).Color;
                // Solid colours keep all four ARGB bytes.
                return new GraphicIO.SolidColorPaint(color.A, color.R, color.G, color.B);
            }

            if (pattern is System.Windows.Media.LinearGradientBrush)
            {
                System.Windows.Media.LinearGradientBrush gradient = (LinearGradientBrush)pattern;
                // A gradient's RelativeTransform must be a RotateTransform, or the cast throws.
                // Each stop becomes a PartialBrush with its colour and offset, and the rotation
                // center and angle are stored alongside.
                RotateTransform pom = (RotateTransform)gradient.RelativeTransform;
                PartialBrush[] brushes = new PartialBrush[gradient.GradientStops.Count];
                for (int i = 0; i < gradient.GradientStops.Count; i++)
                {
                    brushes[i] = new PartialBrush();
                    brushes[i].color = this.colorToSolidColorPaint(gradient.GradientStops[i].Color);
                    brushes[i].Value = gradient.GradientStops[i].Offset;
                }
                return new GraphicIO.LinearColorPaint(new Point(pom.CenterX, pom.CenterY), pom.Angle, brushes);
            }

            if (pattern is System.Windows.Media.RadialGradientBrush)
            {
                System.Windows.Media.RadialGradientBrush gradient = (RadialGradientBrush)pattern;
                RotateTransform pom = (RotateTransform)gradient.RelativeTransform;
                PartialBrush[] brushes = new PartialBrush[gradient.GradientStops.Count];
                for (int i = 0; i < gradient.GradientStops.Count; i++)
                {
                    brushes[i] = new PartialBrush();
                    brushes[i].color = this.colorToSolidColorPaint(gradient.GradientStops[i].Color);
                    brushes[i].Value = gradient.GradientStops[i].Offset;
                }
                // Radial gradients also keep GradientOrigin.
                return new GraphicIO.RadialColorPaint(gradient.GradientOrigin, new Point(pom.CenterX, pom.CenterY), pom.Angle, brushes);
            }
            // Any other brush type, such as an ImageBrush, throws.
            throw new Exception("Brush not supported.");
        }

        private System.Windows.Media.Brush colorTranslation(GraphicIO.Paint pattern)
        {
            // Dispatches on the paint type. A null paint matches none of the tests and reaches the
            // exception at the end.
            if (pattern is GraphicIO.SolidColorPaint)
            {
                GraphicIO.SolidColorPaint paint = (GraphicIO.SolidColorPaint)pattern;
                // A fully transparent paint with all four components 0 stands for a missing brush.
                if (paint.A == 0 && paint.R == 0 && paint.G == 0 && paint.B == 0)
                    return null;
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(paint.A, paint.R, paint.G, paint.B));
            }

            if (pattern is GraphicIO.LinearColorPaint)
            {
                GraphicIO.LinearColorPaint paint = (GraphicIO.LinearColorPaint)pattern;
                LinearGradientBrush ret = new LinearGradientBrush();
                // Stops are rebuilt in stored order with their offsets, and the rotation is
                // restored as a RotateTransform in RelativeTransform.
                foreach (PartialBrush brush in paint.fill)
                    ret.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(brush.color.A, brush.color.R, brush.color.G, brush.color.B), brush.Value));
                ret.RelativeTransform = new RotateTransform(paint.angle, paint.rotationOrigin.X, paint.rotationOrigin.Y);
                return ret;
            }

            if (pattern is GraphicIO.RadialColorPaint)
            {
                GraphicIO.RadialColorPaint paint = (GraphicIO.RadialColorPaint)pattern;
                RadialGradientBrush ret = new RadialGradientBrush();
                foreach (PartialBrush brush in paint.fill)
                    ret.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(brush.color.A, brush.color.R, brush.color.G, brush.color.B), brush.Value));
                ret.RelativeTransform = new RotateTransform(paint.angle, paint.rotationOrigin.X, paint.rotationOrigin.Y);
                // The radial brush also gets back its stored GradientOrigin.
                ret.GradientOrigin = paint.gradientOrigin;
                return ret;
            }
            throw new Exception("Paint not supported.");
        }

        private SolidColorPaint colorToSolidColorPaint(System.Windows.Media.Color pattern)
        {
            // Copies the four channels of a gradient stop's colour.
            return new GraphicIO.SolidColorPaint(pattern.A, pattern.R, pattern.G, pattern.B);
        }
        #endregion
    }
}
