namespace Flowchart
{
    using System;
    using NetworkModel;
    using NetworkUI;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using ZoomAndPan;
    using System.Windows.Media;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using Utils;
    using System.Windows.Controls;

    using System.Linq;
    using System.Windows.Documents;
    using System.Windows.Media.Animation;

    public partial class Diagram
    {
        // state is static, because if there are two flowchart, names should not repeat
        private static uint state = 2;

        // nodes and connectors names, of this diagram alone
        internal ObservableCollection<string> connectorInputs = null;
        internal ObservableCollection<string> connectorOutputs = null;
        // the diagram whose InitializeComponent creates its DiagramViewModel
        internal static Diagram initializing = null;

        // draging data
        private string startOutConnectorName;
        /// <summary>
        /// The node's live OutputConnectors, which are reordered directly during the drag.
        /// </summary>
        private ImpObservableCollection<ConnectorViewModel> sourceCollection;
        private ItemsControl sourceItemsControl;
        private FrameworkElement sourceItem;
        private int oldPosition;
        private Nullable<Point> shift = null;
        /// <summary>
        /// false while a rename text box is open.
        /// </summary>
        private bool allowDragging = true;

        // forbbiden caracters for naming
        private char[] forbiddenCaracters = new char[0];

        public Diagram(string inConnectorName, string outConnectorName, params char[] forbiddnenChars)
        {
            if (forbiddnenChars != null)
            {
                // Set before the name checks below, which depend on it.
                this.forbiddenCaracters = forbiddnenChars;
                // The removed characters are exactly those found in generated names such as "State
                // 12". If any of them stayed forbidden, isNodeNameOk would reject every generated
                // name, and the while loop in CreateNode(Point, bool) would never end.
                repairForbiddenCaracters();
            }

            // isConnectorNameOk reads connectorOutputs, so the lists must exist before the checks
            // below.
            connectorInputs = new ObservableCollection<string>();
            connectorOutputs = new ObservableCollection<string>();

            if (isConnectorNameOk(inConnectorName)) 
            {
                connectorInputs.Add(inConnectorName);
            }
            if (isConnectorNameOk(outConnectorName)) 
            {
                connectorOutputs.Add(outConnectorName);
            }

            // Recorded even when the name above was rejected and never added.
            this.startOutConnectorName = outConnectorName;

            // Resets the shared counter for every new instance.
            state = 2;
            // Runs last. The view model used by isNodeNameOk only exists after this call, because
            // its DataContext is created in XAML. isConnectorNameOk does not use the view model,
            // so the earlier checks do not need it.
            initializing = this;
            this.InitializeComponent();
        }

        public DiagramViewModel ViewModel
        {
            // Casts the DiagramViewModel created as DataContext in XAML; it is available only
            // after InitializeComponent.
            get { return (DiagramViewModel)this.DataContext; }
        }

        // removing not allowed caracters
        private void repairForbiddenCaracters() 
        {
            List<char> stillForbidden= new List<char>();
            foreach(char c in forbiddenCaracters) 
            {
                switch (c) 
                {
                    case 'S':
                    case ' ':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'e':
                    case 'a':
                    case 't':
                        continue;
                    default:
                        stillForbidden.Add(c);
                        break;
                }
            }
            forbiddenCaracters = stillForbidden.ToArray();
        }

        // checking node name
        private bool isNodeNameOk(string name) 
        {
            // A null name throws here instead of returning false.
            if (name.Equals(string.Empty))
            {
                return false;
            }
            foreach (char c in forbiddenCaracters)
            {
                if (name.Contains(c))
                {
                    return false;
                }
            }

            // Node names must be unique across the whole network.
            foreach (NodeViewModel nvm in ViewModel.Network.Nodes)
            {
                if (nvm.Name.Equals(name)) return false;
            }
            return true;
        }

        // checking connector name
        private bool isConnectorNameOk(string name) 
        {
            // A null name throws here instead of returning false.
            if (name.Equals(string.Empty))
            {
                return false;
            }
            foreach (char c in forbiddenCaracters)
            {
                if (name.Contains(c)) 
                {
                    return false;
                }
            }

            // Only output names are compared for duplicates; connectorInputs is not checked.
            foreach (string outputName in connectorOutputs)
            {
                if (outputName.Equals(name)) return false;
            }
            return true;
        }

        // returns position according to mouse cordinates
        private int getPosition(MouseEventArgs e) 
        {
            var mousePos = e.GetPosition(sourceItemsControl);

            if (mousePos.X < 0 || mousePos.Y < 0 || mousePos.X > sourceItemsControl.ActualWidth || mousePos.Y > sourceItemsControl.ActualHeight) {
                // -1 means the cursor is outside the list, and dragFunctionality then leaves the
                // order unchanged.
                return -1;
            }

            // Items.Count is at least 1 here, because the drag started on one of its items.
            var itemH = sourceItemsControl.ActualHeight / sourceItemsControl.Items.Count;
            // Math.Ceiling turns the cursor height into a 1-based slot. The decrement maps that
            // slot to the index the item should take, given that it currently sits at oldPosition.
            // With 4 items in 80 units, itemH is 20; Y = 45 gives slot 3, and with oldPosition 1
            // the result is 2.
            int pos = (int)Math.Ceiling(mousePos.Y / itemH);
            if (pos >= this.oldPosition)
            {
                pos--;
            }
            return pos;
        }

        // starts dragging requested element
        private void startDragging(object sender, MouseEventArgs e)
        {
            if (!allowDragging) return;

            this.sourceItemsControl = (ItemsControl)sender;

            //clicked element
            var eventSource = (FrameworkElement)(this.sourceItemsControl).ContainerFromElement((Visual)e.OriginalSource);
            var connector = (ConnectorViewModel)eventSource.DataContext;

            // getting old position if drag fails
            this.oldPosition = this.sourceItemsControl.Items.IndexOf(connector);
            
            // Stops the node from being moved by the same mouse gesture. dropFunctionality resets
            // it.
            NodeItem.cannotDrag = true;
            this.sourceCollection = connector.ParentNode.OutputConnectors;
            this.sourceItem = (FrameworkElement)e.OriginalSource;
            // The real item is hidden while draggingHelper shows its name under the cursor.
            this.sourceItem.Visibility = Visibility.Hidden;

            this.draggingHelper.Visibility = System.Windows.Visibility.Visible;
            this.draggingHelper.Items.Clear();
            this.draggingHelper.Items.Add(connector.Name);

            // adding mouse events
            this.mainGrid.MouseMove += this.dragFunctionality;
            // The handlers go on mainGrid, so moves outside the node are still tracked.
            // dropFunctionality removes both.
            this.mainGrid.MouseUp += this.dropFunctionality;
        }

        // checks position in output connectors collection and moves output connector in collection
        private void dragFunctionality(object sender, MouseEventArgs e)
        {
            if (shift == null)
            {
                // shift is the grab point inside the dragged item. It is taken on the first move
                // and reset on drop, so the helper keeps the same offset from the cursor for the
                // whole drag.
                shift = new Nullable<Point>(e.GetPosition(this.sourceItem));
            }

            draggingHelper.Margin = new Thickness(e.GetPosition((Grid)this.draggingHelper.Parent).X - shift.Value.X,
                e.GetPosition((Grid)this.draggingHelper.Parent).Y - shift.Value.Y, 0, 0);

            var newPos = getPosition(e);
            if (newPos != this.oldPosition && newPos > -1)
            {
                // The collection is reordered live during the drag, not only on drop.
                this.sourceCollection.Move(this.oldPosition, newPos);
                this.oldPosition = newPos;
            }
        }

        // finishing output connector drag and drop procedure
        private void dropFunctionality(object sender, MouseEventArgs e)
        {
            // Cleared so the next drag measures a fresh grab point.
            shift = null;
            this.draggingHelper.Visibility = Visibility.Collapsed;
            this.draggingHelper.Items.Clear();
            this.sourceItem.Visibility = System.Windows.Visibility.Visible;

            this.mainGrid.MouseMove -= this.dragFunctionality;
            this.mainGrid.MouseUp -= this.dropFunctionality;
            NodeItem.cannotDrag = false;

            // keeping the start output connector at the end
            int oldIndex = -1;
            int j;
            for (j = 0; j < this.sourceCollection.Count; j++)
            {
                if (this.sourceCollection[j].Name.Equals(startOutConnectorName))
                {
                    oldIndex = j;
                    break;
                }
            }
            int lastIndex = this.sourceCollection.Count - 1;
            if (oldIndex != -1) 
            {
                // Whatever order the drag produced, the start output connector goes back to the
                // last slot: [A, start, B] becomes [A, B, start].
                this.sourceCollection.Move(oldIndex, lastIndex);
            }
        }

        // rename output connector
        private void connectorNameChange(object sender, MouseEventArgs e)
        {
            // Only a double click on the name text starts a rename, not a double click on the
            // connector dot.
            if (!(e.OriginalSource is TextBlock)) return;
            var eventSource = (FrameworkElement)((ItemsControl)sender).ContainerFromElement((Visual)e.OriginalSource);
            var connector = (ConnectorViewModel)eventSource.DataContext;
            // Blocks startDragging while the text box is open; newNameTextBox_LostFocus turns it
            // back on.
            allowDragging = false;
            FrameworkElement newNameSource = (FrameworkElement)e.OriginalSource;
            newNameSource.Visibility = Visibility.Collapsed;

            // A span of 1 keeps the box in the name column of the connector row; the node label
            // uses 3 to cover the whole node header.
            makeTextBox(newNameSource, connector, HorizontalAlignment.Right, 1);
        }

        // rename node
        private void nodeNameChange(object sender, MouseEventArgs e)
        {
            allowDragging = false;
            var newNameSource = (FrameworkElement)sender;
            newNameSource.Visibility = Visibility.Collapsed;
            makeTextBox(newNameSource, newNameSource.DataContext, HorizontalAlignment.Center, 3);
        }

        // making textbox to change name
        private void makeTextBox(FrameworkElement physicSource, Object logicSource, HorizontalAlignment alignment, int columnSpan) 
        {
            TextBox newNameTextBox = new TextBox();
            ((Grid)physicSource.Parent).Children.Add(newNameTextBox);
            newNameTextBox.HorizontalAlignment = alignment;
            newNameTextBox.MinWidth = 60;
            // nameChangingProcedure reads this pair back as the label to restore and the view
            // model to rename.
            newNameTextBox.Tag = new[] { physicSource, logicSource };
            newNameTextBox.SetValue(Grid.ColumnSpanProperty, columnSpan);
            NodeItem.cannotDrag = true;
            // Focus is requested on Loaded because the box cannot take focus before it is in the
            // visual tree.
            newNameTextBox.Loaded += newNameTextBox_Loaded;
            newNameTextBox.LostFocus += newNameTextBox_LostFocus;
            newNameTextBox.KeyUp += newNameTextBox_Enter;
        }

        private void newNameTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Focus();
        }

        private void newNameTextBox_Enter(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            return;
        }

        // deleting physic textbox
        private void newNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            NodeItem.cannotDrag = false;
            allowDragging = true;
            var newNameTextBox = (TextBox)sender;
            ((Grid)newNameTextBox.Parent).Children.Remove(newNameTextBox);
            nameChangingProcedure((object[])newNameTextBox.Tag, newNameTextBox.Text);
        }

        // changing nodes name
        private void nameChangingProcedure(object[] source, string newName) 
        {
            ((FrameworkElement)source[0]).Visibility = Visibility.Visible;
            // The label is made visible again before any check, so a rejected name still restores
            // it. The Tag built in makeTextBox always has two entries.
            if (source.Length != 2)
            {
                return;
            }
            string oldName;
            // This is an exact type match. An instance of a derived type falls through both
            // branches, and no name changes.
            if (source[1].GetType().Equals(typeof(ConnectorViewModel))) 
            {
                // An empty, forbidden or duplicate name discards the edit silently. Entering the
                // unchanged name also fails, because that name already exists.
                if (!isConnectorNameOk(newName)) 
                {
                    return;
                }
                var logicSource = (ConnectorViewModel)source[1];
                oldName = logicSource.Name;
                // Output connectors are shared by name across all nodes, so renaming one renames
                // the matching output on every node.
                foreach (NodeViewModel nvm in ViewModel.Network.Nodes)
                {
                    foreach (ConnectorViewModel cvm in nvm.OutputConnectors)
                    {
                        if (cvm.Name.Equals(oldName)) 
                        {
                            cvm.Name=newName;
                        }
                    }
                }
                int i;
                for (i = 0; i < connectorOutputs.Count; i++)
                {
                    if (connectorOutputs[i].Equals(oldName))
                    {
                        connectorOutputs[i] = newName;
                        break;
                    }
                }

                NameChangedArgs change = new NameChangedArgs(oldName, newName);
                change.RoutedEvent = ConnectorNameChangedEvent;
                this.RaiseEvent(change);
                return;
            }
            else
            {
                if (source[1].GetType().Equals(typeof(NodeViewModel))) 
                {
                    if (!isNodeNameOk(newName)) 
                    {
                        return;
                    }
                    var logicSource = (NodeViewModel)source[1];
                    oldName = logicSource.Name;
                    logicSource.Name = newName;

                    NameChangedArgs change = new NameChangedArgs(oldName, newName);
                    change.RoutedEvent = NodeNameChangedEvent;
                    this.RaiseEvent(change);
                    return;
                }
            }
        }

        //Event handler for the ConnectionDragStarted event on the NetworkView.
        private void networkControl_ConnectionDragStarted(object sender, ConnectionDragStartedEventArgs e)
        {
            var draggedOutConnector = (ConnectorViewModel)e.ConnectorDraggedOut;
            // Taken relative to networkControl, the same space as node positions.
            var curDragPoint = Mouse.GetPosition(networkControl);
            var connection = ViewModel.ConnectionDragStarted(draggedOutConnector, curDragPoint);

            //Set the Connection property of the event arg. This instructs the NetworkView that we want to start dragging the
            //newly created connection.
            e.Connection = connection;
        }

        //Event handler for the QueryConnectionFeedback event on the NetworkView.
        private void networkControl_QueryConnectionFeedback(object sender, QueryConnectionFeedbackEventArgs e)
        {
            var draggedOutConnector = (ConnectorViewModel)e.ConnectorDraggedOut;
            var draggedOverConnector = (ConnectorViewModel)e.DraggedOverConnector;

            object feedbackIndicator = null;
            Boolean connectionOk = true;
            ViewModel.QueryConnnectionFeedback(draggedOutConnector, draggedOverConnector, out feedbackIndicator, out connectionOk);
            e.FeedbackIndicator = feedbackIndicator;
            e.ConnectionOk = connectionOk;
        }

        //Event handler for the ConnectionDragging event on the NetworkView.
        private void networkControl_ConnectionDragging(object sender, ConnectionDraggingEventArgs e)
        {
            var curDragPoint = Mouse.GetPosition(networkControl);
            var connection = (ConnectionViewModel)e.Connection;
            ViewModel.ConnectionDragging(curDragPoint, connection);
        }

        //Event handler for the ConnectionDragCompleted event on the NetworkView.
        private void networkControl_ConnectionDragCompleted(object sender, ConnectionDragCompletedEventArgs e)
        {
            var draggedOutConnector = (ConnectorViewModel)e.ConnectorDraggedOut;
            var draggedOverConnector = (ConnectorViewModel)e.ConnectorDraggedOver;
            var connection = (ConnectionViewModel)e.Connection;
            // ConnectionCreate is raised only when the view model accepts the connection.
            if (ViewModel.ConnectionDragCompleted(connection, draggedOutConnector, draggedOverConnector)) 
            {
                // A connection is identified by source node name and output name, the same pair
                // that SaveContent and LoadContent take.
                ConnectionEventArgs conn = new ConnectionEventArgs(connection.SourceConnector.ParentNode.Name, connection.SourceConnector.Name);
                conn.RoutedEvent = ConnectionCreatedEvent;
                this.RaiseEvent(conn);
            }
        }

        // deleting selected nodes
        private void DeleteSelectedNodes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The nodes are copied because DeleteNode changes Nodes during the loop. The count
            // check always keeps one node, so when every node is selected, the last one in order
            // survives.
            var nodesCopy = ViewModel.network.Nodes.ToArray();

            foreach (var item in nodesCopy)
            {
                if (ViewModel.network.Nodes.Count == 1)
                    break;
                if (item.IsSelected)
                {
                    // Delete events are raised before DeleteNode, while each connection can still
                    // reach its source connector and parent node name.
                    foreach (ConnectionViewModel cvm in item.AttachedConnections)
                    {
                        ConnectionEventArgs conn = new ConnectionEventArgs(cvm.SourceConnector.ParentNode.Name, cvm.SourceConnector.Name);
                        conn.RoutedEvent = ConnectionDeleteEvent;
                        this.RaiseEvent(conn);
                    }
                    ViewModel.DeleteNode(item);

                    NodeDeleteEventArgs del = new NodeDeleteEventArgs(item.Name);
                    del.RoutedEvent = NodeDeleteEvent;
                    this.RaiseEvent(del);
                }
            }
        }

        // create new node
        private void CreateNode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CreateNode();
        }

        // deleting requested node
        private void DeleteNode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The last remaining node is never deleted.
            if (ViewModel.network.Nodes.Count == 1)
                return;
            var node = (NodeViewModel)e.Parameter;
            foreach (ConnectionViewModel cvm in node.AttachedConnections)
            {
                ConnectionEventArgs conn = new ConnectionEventArgs(cvm.SourceConnector.ParentNode.Name, cvm.SourceConnector.Name);
                conn.RoutedEvent = ConnectionDeleteEvent;
                this.RaiseEvent(conn);
            }
            ViewModel.DeleteNode(node);
            
            NodeDeleteEventArgs del = new NodeDeleteEventArgs(node.Name);
            del.RoutedEvent = NodeDeleteEvent;
            this.RaiseEvent(del);
        }

        // deleting requested connection
        private void DeleteConnection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var connection = (ConnectionViewModel)e.Parameter;
            // Raised before removal, while the connection still has its source connector.
            ConnectionEventArgs conn = new ConnectionEventArgs(connection.SourceConnector.ParentNode.Name, connection.SourceConnector.Name);
            conn.RoutedEvent = ConnectionDeleteEvent;
            this.RaiseEvent(conn);
            ViewModel.DeleteConnection(connection);
        }

        // default create node procedure
        private void CreateNode() 
        {
            var point = Mouse.GetPosition(networkControl);
            CreateNode(point, true);
        }

        /// <summary>
        /// Creates a new node of default dimensions on the NetworkView at the specified point.
        /// </summary>
        /// <param name="position">The position of the new NodeViewModel instance.</param>
        public void CreateNode(Point position, bool centerNode)
        {
            // Skips names that are already taken. With state at 2 and nodes "State 2" and "State
            // 3" present, the loop stops at 4, the new node is "State 4", and state ends at 5.
            while(!isNodeNameOk("State "+state))
            {
                state++;
            }
            ViewModel.CreateNode("State " + state, position, centerNode);
            state++;
        }

        // create node with specific name, for adding already existing node, that's why if name consists of state and state number is greater than
        // static counter, counter is gained
        public void CreateNode(String name, Point position, bool centerNode)
        {
            int number;
            // Keeps the shared counter ahead of loaded names: adding "State 7" while state is 5
            // sets it to 8. Math.Min stops Substring from throwing on names shorter than six
            // characters. A name of exactly "State " leaves an empty number, which TryParse
            // rejects. This overload does not check the name for forbidden characters or
            // duplicates.
            if (name.Substring(0,Math.Min(6,name.Length)).Equals("State ") && Int32.TryParse(name.Substring(6), out number) && number >= state) 
            {
                state = (uint)number + 1;
            }
            ViewModel.CreateNode(name, position, centerNode);
        }

        //// outer connectors operations ////

        // adding output connector
        public Boolean addOutput(String name) 
        {
            if (!isConnectorNameOk(name)) 
            {
                return false;
            }
            foreach (NodeViewModel nvm in ViewModel.network.Nodes) 
            {
               
                // last element must be moved to the end
                nvm.OutputConnectors.Add(new ConnectorViewModel(name));
                // A new connector lands after the start output connector, so the two are swapped
                // to keep start last. [A, start] plus B gives [A, start, B] and then [A, B,
                // start]. This expects each list to already hold at least one entry; on an empty
                // list Count-2 is -1.
                nvm.OutputConnectors.Move(nvm.OutputConnectors.Count-2, nvm.OutputConnectors.Count - 1);
                
            }
            // connectorOutputs is reordered the same way, so it keeps the order of the nodes'
            // lists.
            connectorOutputs.Add(name);
            // last element must be moved to the end
            connectorOutputs.Move(connectorOutputs.Count-2, connectorOutputs.Count-1);

            return true;
        }

        // removing outer connector
        public void removeOutput(String name)
        {
            foreach (NodeViewModel nvm in ViewModel.network.Nodes)
            {
                // Both arrays are copied because connectors and connections are removed inside
                // these loops.
                var outCons = nvm.OutputConnectors.ToArray();
                foreach (ConnectorViewModel cvm in outCons)
                {
                    if (cvm.Name.Equals(name))
                    {
                        if (cvm.IsConnectionAttached)
                        {
                            var attchCons = cvm.AttachedConnections.ToArray();
                            foreach (ConnectionViewModel c in attchCons) 
                            {
                                // Attached connections are deleted before their connector is
                                // removed.
                                ViewModel.DeleteConnection(c);
                            }
                        }
                        nvm.OutputConnectors.Remove(cvm);
                    }
                }
            }
            connectorOutputs.Remove(name);
        }

        // changing outer connector name (public function)
        public Boolean changeOutConnectorName(String oldName, String newName) 
        {
            if (!isConnectorNameOk(newName)) 
            {
                return false;
            }
            // Both checks come before any change, so a false result leaves every name as it was.
            if (!connectorOutputs.Contains(oldName))
            {
                return false;
            }
            foreach (NodeViewModel nvm in ViewModel.network.Nodes)
            {
                foreach (ConnectorViewModel cvm in nvm.OutputConnectors)
                {
                    if (cvm.Name.Equals(oldName))
                    {
                        cvm.Name = newName;
                    }
                }
            }
            int i;
            for (i = 0; i < connectorOutputs.Count; i++)
            {
                if (connectorOutputs[i].Equals(oldName))
                {
                    connectorOutputs[i] = newName;
                    break;
                }
            }
            NameChangedArgs change = new NameChangedArgs(oldName, newName);
            change.RoutedEvent = ConnectorNameChangedEvent;
            this.RaiseEvent(change);

            return true;
        }

        // changing node name (public function)
        public Boolean changeNodeName(String oldName, String newName)
        {
            if (!isNodeNameOk(newName))
            {
                return false;
            }
            
            foreach (NodeViewModel nvm in ViewModel.network.Nodes)
            {
                // Names are unique, so only the first match is renamed and its event raised. false
                // means no node had oldName.
                if (nvm.Name.Equals(oldName)) 
                {
                    nvm.Name = newName;
                    NameChangedArgs change = new NameChangedArgs(oldName, newName);
                    change.RoutedEvent = NodeNameChangedEvent;
                    this.RaiseEvent(change);
                    return true;
                }
            }
            return false;
        }

        private void Node_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var item = (FrameworkElement)sender;
            var node = (NodeViewModel)item.DataContext;
            // The stored size feeds DetermineAreaOfNodes for Fit content.
            node.Size = new Size(item.ActualWidth, item.ActualHeight);
        }

        // ivokes when name is changed
        public class NameChangedArgs : RoutedEventArgs
        {
            private String oldName;
            private String newName;

            public NameChangedArgs(String oldName, String newName)
            {
                this.oldName = oldName;
                this.newName = newName;
            }

            public String OldName
            {
                get { return oldName; }
            }

            public String NewName
            {
                get { return newName; }
            }
        }

        /// <summary>
        /// These routed events bubble, so a handler on any ancestor element also receives them.
        /// </summary>
        public delegate void NameChangedEventHandler(object sender, Diagram.NameChangedArgs e);

        public event NameChangedEventHandler NodeNameChanged
        {
            add { AddHandler(NodeNameChangedEvent, value); }
            remove { RemoveHandler(NodeNameChangedEvent, value); }
        }
        public event NameChangedEventHandler ConnectorNameChanged
        {
            add { AddHandler(ConnectorNameChangedEvent, value); }
            remove { RemoveHandler(ConnectorNameChangedEvent, value); }
        }

        // RoutedEvents

        public static RoutedEvent NodeNameChangedEvent = EventManager.RegisterRoutedEvent(
    "NodeNameChanged", RoutingStrategy.Bubble, typeof(NameChangedEventHandler), typeof(Diagram));
        public static RoutedEvent ConnectorNameChangedEvent = EventManager.RegisterRoutedEvent(
    "ConnectorNameChanged", RoutingStrategy.Bubble, typeof(NameChangedEventHandler), typeof(Diagram));

        // node delete event

        public class NodeDeleteEventArgs : RoutedEventArgs
        {

            private String nodeName;

            public NodeDeleteEventArgs(String nodeName)
            {
                this.nodeName = nodeName;
            }

            public String NodeName
            {
                get { return nodeName; }
            }
        }

        public delegate void NodeDeleteEventHandler(object sender, Diagram.NodeDeleteEventArgs e);

        public event NodeDeleteEventHandler NodeDelete
        {
            add { AddHandler(NodeDeleteEvent, value); }
            remove { RemoveHandler(NodeDeleteEvent, value); }
        }

        public static RoutedEvent NodeDeleteEvent = EventManager.RegisterRoutedEvent(
    "NodeDelete", RoutingStrategy.Bubble, typeof(NodeDeleteEventHandler), typeof(Diagram));

        
        // on connection creation

        public class ConnectionEventArgs : RoutedEventArgs
        {
            private String nodeName;
            private String outConnectorName;

            public ConnectionEventArgs(String nodeName, String outConnectorName)
            {
                this.nodeName = nodeName;
                this.outConnectorName = outConnectorName;
            }

            public String NodeName
            {
                get { return nodeName; }
            }
            public String OutConnectorName
            {
                get { return outConnectorName; }
            }
        }

        public delegate void ConnectionEventHandler(object sender, Diagram.ConnectionEventArgs e);

        public event ConnectionEventHandler ConnectionCreate
        {
            add { AddHandler(ConnectionCreatedEvent, value); }
            remove { RemoveHandler(ConnectionCreatedEvent, value); }
        }

        public static RoutedEvent ConnectionCreatedEvent = EventManager.RegisterRoutedEvent(
    "ConnectionCreate", RoutingStrategy.Bubble, typeof(ConnectionEventHandler), typeof(Diagram));

        // on connection delete

        public static RoutedEvent ConnectionDeleteEvent = EventManager.RegisterRoutedEvent(
    "ConnectionDelete", RoutingStrategy.Bubble, typeof(ConnectionEventHandler), typeof(Diagram));

        public event ConnectionEventHandler ConnectionDelete
        {
            add { AddHandler(ConnectionDeleteEvent, value); }
            remove { RemoveHandler(ConnectionDeleteEvent, value); }
        }

        // On content select

        public class ContentEventArgs : RoutedEventArgs
        {
            private Object content;
            private String nodeName;
            private String outConnectorName;

            public ContentEventArgs(Object content, String nodeName, String outConnectorName)
            {
                this.content = content;
                this.nodeName = nodeName;
                this.outConnectorName = outConnectorName;
            }

            public Object Content
            {
                get { return content; }
            }

            public String NodeName
            {
                get { return nodeName; }
            }
            public String OutConnectorName
            {
                get { return outConnectorName; }
            }
        }

        public delegate void ContentEventHandler(object sender, Diagram.ContentEventArgs e);

        public event ContentEventHandler ContentClick
        {
            add { AddHandler(ContentClickEvent, value); }
            remove { RemoveHandler(ContentClickEvent, value); }
        }

        public static RoutedEvent ContentClickEvent = EventManager.RegisterRoutedEvent(
    "ContentClick", RoutingStrategy.Bubble, typeof(ContentEventHandler), typeof(Diagram));

        private void SendContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var connection = (ConnectionViewModel)e.Parameter;
            // The connection is reported by the same node and output name pair that SaveContent
            // expects.
            ContentEventArgs contentArgs = new ContentEventArgs(connection.Content, connection.SourceConnector.ParentNode.Name, connection.SourceConnector.Name);
            contentArgs.RoutedEvent = ContentClickEvent;
            this.RaiseEvent(contentArgs);
        }

        // saving content to requested connection, node and connector must exist
        public void SaveContent(Object content, String nodeName, String connectorName) 
        {
            // The FindConnection result is used without a check, so the node and connector must
            // exist.
            var connection = ViewModel.FindConnection(nodeName, connectorName);
            connection.Content = content;
        }

        // loading connection content
        public Object LoadContent(String nodeName, String connectorName) 
        {
            // The FindConnection result is used without a check, so the node and connector must
            // exist.
            var connection = ViewModel.FindConnection(nodeName, connectorName);
            return connection.Content;
        }

        public ObservableCollection<String> OutputConnectorNames 
        {
            get
            {
                // Returns this diagram's list itself, which the diagram goes on changing.
                return connectorOutputs;
            }
        }

        //// ZOOM and PAN functionality ////

        /// <summary>
        /// Specifies the current state of the mouse handling logic.
        /// </summary>
        private MouseHandlingMode mouseHandlingMode;

        /// <summary>
        /// When the user has the mouse button down and we're watching to see if this will become a drag to zoom action,
        /// this stores the zoom and pan control mouse button down point.
        /// </summary>
        private Point origZoomAndPanControlMouseDownPoint;

        /// <summary>
        /// When the user has the mouse button down and we're watching to see if this will become a drag to zoom action,
        /// this stores the content mouse button down point.
        /// </summary>
        private Point origContentMouseDownPoint;

        /// <summary>
        /// Records which mouse button clicked during mouse dragging.
        /// </summary>
        private MouseButton mouseButtonDown;

        /// <summary>
        /// Saves the previous zoom rectangle, pressing the backspace key jumps back to this zoom rectangle.
        /// </summary>
        private Rect prevZoomRect;

        /// <summary>
        /// Save the previous content scale, pressing the backspace key jumps back to this scale.
        /// </summary>
        private double prevZoomScale;

        /// <summary>
        /// Set to 'true' when the previous zoom rect is saved.
        /// </summary>
        private bool prevZoomRectSet = false;

        //Event raised when the user presses a mouse button on the network control.
        private void networkControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Set focus on the network control so that keyboards events are picked up (e.g. delete selection).
            networkControl.Focus();
            Keyboard.Focus(networkControl);

            this.mouseButtonDown = e.ChangedButton;
            this.origZoomAndPanControlMouseDownPoint = e.GetPosition(zoomAndPanControl);
            this.origContentMouseDownPoint = e.GetPosition(networkControl);

            // Shift takes priority over plain left-click panning. Ctrl plus left, or the middle
            // button, leaves the mode unchanged.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 &&
                (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {
                //
                // Shift + left- or right-down initiates zooming mode.
                //
                this.mouseHandlingMode = MouseHandlingMode.Zooming;
            }
            else if (this.mouseButtonDown == MouseButton.Left &&
                     (Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) == 0)
            {
                // 
                // Just a plain old left-down initiates panning mode.
                //
                this.mouseHandlingMode = MouseHandlingMode.Panning;
            }

            if (this.mouseHandlingMode != MouseHandlingMode.None)
            {
                //
                // Capture the mouse so that we eventually receive the mouse up event.
                //
                networkControl.CaptureMouse();
                e.Handled = true;
            }
        }

        //Event raised when the user releases a mouse button on the network control.
        private void networkControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.mouseHandlingMode != MouseHandlingMode.None)
            {
                if (this.mouseHandlingMode == MouseHandlingMode.Panning)
                {
                    //
                    // Panning ended.
                    //
                }
                else if (this.mouseHandlingMode == MouseHandlingMode.Zooming)
                {
                    if (this.mouseButtonDown == MouseButton.Left)
                    {
                        //
                        // Shift + left-click zooms in on a point.
                        //
                        ZoomIn(this.origContentMouseDownPoint);
                    }
                    else if (this.mouseButtonDown == MouseButton.Right)
                    {
                        //
                        // Shift + right-click zooms out from a point.
                        //
                        ZoomOut(this.origContentMouseDownPoint);
                    }
                }
                else if (this.mouseHandlingMode == MouseHandlingMode.DragZooming)
                {
                    //
                    // When drag-zooming has finished we zoom in on the rectangle that was highlighted by the user.
                    //
                    ApplyDragZoomRect();
                }
                // Undoes what DragPanning set and ends the capture taken on mouse down.
                networkControl.IsClearSelectionOnEmptySpaceClickEnabled = true;
                Mouse.OverrideCursor = null;
                networkControl.ReleaseMouseCapture();
                this.mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        //Event raised when the user moves the mouse over the network control.
        private void networkControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.mouseHandlingMode == MouseHandlingMode.Panning)
            {
                //
                // The user is left-dragging the mouse.
                // Pan the viewport by the appropriate amount.
                //
                Point curZoomAndPanControlMousePoint = e.GetPosition(zoomAndPanControl);
                // The threshold is measured in zoomAndPanControl coordinates, so it stays 10 units
                // on screen at any zoom level.
                Vector dragOffset = curZoomAndPanControlMousePoint - this.origZoomAndPanControlMouseDownPoint;

                double dragThreshold = 10;
                if (Math.Abs(dragOffset.X) > dragThreshold ||
                    Math.Abs(dragOffset.Y) > dragThreshold)
                {
                    //
                    // When the drag crosses a threshold the panning mode changes to DragPanning.
                    // At this point we show special mouse cursors.
                    //
                    this.mouseHandlingMode = MouseHandlingMode.DragPanning;
                    networkControl.IsClearSelectionOnEmptySpaceClickEnabled = false; // Don't clear selection when left-click dragging empty space.
                    Mouse.OverrideCursor = Cursors.ScrollAll;
                }

                e.Handled = true;
            }
            else if (this.mouseHandlingMode == MouseHandlingMode.DragPanning)
            {
                //
                // The user is dragging the content with the mouse.
                //
                Point curContentMousePoint = e.GetPosition(networkControl);
                Vector dragOffset = curContentMousePoint - this.origContentMouseDownPoint;
                // Subtracting the drag offset moves the content along with the cursor. Afterwards
                // the content point under the cursor is again origContentMouseDownPoint, so that
                // point never needs updating during the drag.
                zoomAndPanControl.ContentOffsetX -= dragOffset.X;
                zoomAndPanControl.ContentOffsetY -= dragOffset.Y;

                e.Handled = true;
            }
            else if (this.mouseHandlingMode == MouseHandlingMode.Zooming)
            {
                Point curZoomAndPanControlMousePoint = e.GetPosition(zoomAndPanControl);
                Vector dragOffset = curZoomAndPanControlMousePoint - this.origZoomAndPanControlMouseDownPoint;
                double dragThreshold = 10;

                // Only the left button can turn into a rubber-band zoom. A right-button drag still
                // zooms out at the press point on release.
                if (this.mouseButtonDown == MouseButton.Left)
                {
                    //
                    // When zooming we start a rubber-band zoom.
                    // The rubber-band gets displayed and the user can drag the rubber-band around.
                    //
                    if (Math.Abs(dragOffset.X) > dragThreshold ||
                        Math.Abs(dragOffset.Y) > dragThreshold)
                    {
                        this.mouseHandlingMode = MouseHandlingMode.DragZooming;
                        Point curContentMousePoint = e.GetPosition(networkControl);
                        InitDragZoomRect(this.origContentMouseDownPoint, curContentMousePoint);
                    }
                }

                e.Handled = true;
            }
            else if (this.mouseHandlingMode == MouseHandlingMode.DragZooming)
            {
                //
                // When drag-zooming we continually update the position of the rubber-band
                // that the user is dragging.
                //
                Point curContentMousePoint = e.GetPosition(networkControl);
                SetDragZoomRect(this.origContentMouseDownPoint, curContentMousePoint);

                e.Handled = true;
            }
        }

        // Event raised by rotating the mouse wheel
        private void networkControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //
            // Perform a zoom in / out on the content.
            //
            e.Handled = true;

            // A zero delta does nothing.
            if (e.Delta > 0)
            {
                Point curContentMousePoint = e.GetPosition(networkControl);
                ZoomIn(curContentMousePoint);
            }
            else if (e.Delta < 0)
            {
                Point curContentMousePoint = e.GetPosition(networkControl);
                ZoomOut(curContentMousePoint);
            }
        }

        /// <summary>
        /// Event raised on mouse double click to align the content.
        /// </summary>
        private void networkControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Perform 'snap' on double-click (both left and right mouse buttons).
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                Point curContentMousePoint = e.GetPosition(networkControl);
                zoomAndPanControl.AnimatedSnapTo(curContentMousePoint);
            }
        }

        //Executed when the user selects the zoom in command.
        private void ZoomIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Command zooms use the control's current zoom focus rather than the mouse position.
            ZoomIn(
                new Point(
                    zoomAndPanControl.ContentZoomFocusX,
                    zoomAndPanControl.ContentZoomFocusY
                    )
                );
        }

        //Executed when the user selects the zoom out command.
        private void ZoomOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomOut(
                new Point(
                    zoomAndPanControl.ContentZoomFocusX,
                    zoomAndPanControl.ContentZoomFocusY
                    )
                );
        }

        //Executed when the user selects the jump back to previous zoom command.
        private void JumpBackToPrevZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JumpBackToPrevZoom();
        }

        // Determines whether or not the user can Jump back to the previous zoom level.
        private void JumpBackToPrevZoom_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.prevZoomRectSet;
        }

        // Executed when the user selects the zoom to fit command.
        private void FitContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {           
            IList nodes = null;
            if (networkControl.SelectedNodes.Count > 0) 
            {
                nodes = networkControl.SelectedNodes;
            }
            else 
            {
                nodes = ViewModel.Network.Nodes;
                if (nodes.Count == 0)
                {
                    // Returns before SavePrevZoomRect, so an empty network keeps the earlier
                    // jump-back point.
                    return;
                }
            }
            
            // Saved before the animation changes the offset and scale.
            SavePrevZoomRect();

            Rect nodesRect = DetermineAreaOfNodes(nodes);
            // Adds a margin of 1/40 of the view on each side: an 800 by 600 view adds 20
            // horizontally and 15 vertically.
            nodesRect.Inflate(networkControl.ActualWidth / 40, networkControl.ActualHeight / 40);
            zoomAndPanControl.AnimatedZoomTo(nodesRect);
        }

        // determines region occupied by nodes
        private Rect DetermineAreaOfNodes(IList nodes) 
        {
            // Expects at least one node; FitContent_Executed only calls this with a non-empty
            // list.
            var nvm = (NodeViewModel)nodes[0];
            Rect rect = new Rect(
                nvm.X,
                nvm.Y,
                nvm.Size.Width,
                nvm.Size.Height);
            int i;
            for (i = 1; i < nodes.Count; i++) 
            {
                var viewModel = (NodeViewModel)nodes[i];
                Rect nodeRect = new Rect(
                viewModel.X,
                viewModel.Y,
                viewModel.Size.Width,
                viewModel.Size.Height);
                rect = Rect.Union(rect, nodeRect);
            }
            return rect;
        }

        //Executed when the user selects the zoom to fill command.
        private void Fill_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SavePrevZoomRect();
            zoomAndPanControl.AnimatedScaleToFit();
        }

        // Executed when the user selects the 100% zoom command.
        private void OneHundredPercent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SavePrevZoomRect();
            zoomAndPanControl.AnimatedZoomTo(1.0);
        }

        //Jumps back to the previous zoom level.
        private void JumpBackToPrevZoom()
        {
            this.zoomAndPanControl.AnimatedZoomTo(
                      this.prevZoomScale,
                      this.prevZoomRect);
            // Only one step back is kept. After jumping, the command and Backspace stay disabled
            // until another zoom is saved.
            ClearPrevZoomRect();
        }

        //Zooms out by constant amount
        private void ZoomOut(Point contentZoomCenter)
        {
            // A fixed additive step of 0.1: from 1.0, one step out asks for 0.9 and one step in
            // asks for 1.1.
            this.zoomAndPanControl.ZoomAboutPoint(this.zoomAndPanControl.ContentScale - 0.1, contentZoomCenter);
        }

        //Zooms in by constant amount
        private void ZoomIn(Point contentZoomCenter)
        {
            this.zoomAndPanControl.ZoomAboutPoint(this.zoomAndPanControl.ContentScale + 0.1, contentZoomCenter);
        }
        
        //Initializes dragZoom object
        private void InitDragZoomRect(Point pt1, Point pt2)
        {
            SetDragZoomRect(pt1, pt2);

            this.dragZoomCanvas.Visibility = Visibility.Visible;
            this.dragZoomBorder.Opacity = 0.5;
        }

        //Sets rectangle for dragZoom
        private void SetDragZoomRect(Point pt1, Point pt2)
        {
            // Normalises the rectangle so width and height are never negative, whatever the drag
            // direction. pt1 (100, 50) and pt2 (40, 80) give x 40, width 60, y 50, height 30.
            double x, y, width, height;

            //
            // Membduat persegi panjang dari dua titik koordinat.
            //
            if (pt2.X < pt1.X)
            {
                x = pt2.X;
                width = pt1.X - pt2.X;
            }
            else
            {
                x = pt1.X;
                width = pt2.X - pt1.X;
            }

            if (pt2.Y < pt1.Y)
            {
                y = pt2.Y;
                height = pt1.Y - pt2.Y;
            }
            else
            {
                y = pt1.Y;
                height = pt2.Y - pt1.Y;
            }

            Canvas.SetLeft(this.dragZoomBorder, x);
            Canvas.SetTop(this.dragZoomBorder, y);
            this.dragZoomBorder.Width = width;
            this.dragZoomBorder.Height = height;
        }

        // Zooms to the drag-zoom rectangle and fades the rectangle out.
        private void ApplyDragZoomRect()
        {
            //
            // Record the previous zoom level, so that we can jump back to it when the backspace key is pressed.
            //
            SavePrevZoomRect();

            //
            // Zoom into the rectangle that the user has chosen.
            //
            double x = Canvas.GetLeft(this.dragZoomBorder);
            double y = Canvas.GetTop(this.dragZoomBorder);
            double width = this.dragZoomBorder.Width;
            double height = this.dragZoomBorder.Height;
            this.zoomAndPanControl.AnimatedZoomTo(new Rect(x, y, width, height));

            FadeOutDragZoomRect();
        }

        // Fade-out the drag zoom rectangle.
        private void FadeOutDragZoomRect()
        {
            AnimationHelper.StartAnimation(this.dragZoomBorder, Border.OpacityProperty, 0.0, 0.1,
                delegate (object sender, EventArgs e)
                {
                    // The canvas is collapsed only after the 0.1 fade ends. Opacity stays 0 until
                    // InitDragZoomRect sets it back to 0.5.
                    this.dragZoomCanvas.Visibility = Visibility.Collapsed;
                }
                );
        }

        /// <summary>
        /// Stores the current zoom level so that the user can jump back to it when they press 
        /// the backspace key.
        /// </summary>
        private void SavePrevZoomRect()
        {
            // The viewport is stored in content coordinates together with the scale, the same pair
            // AnimatedZoomTo takes back in JumpBackToPrevZoom.
            this.prevZoomRect = new Rect(
                this.zoomAndPanControl.ContentOffsetX, this.zoomAndPanControl.ContentOffsetY,
                this.zoomAndPanControl.ContentViewportWidth, this.zoomAndPanControl.ContentViewportHeight
                );
            this.prevZoomScale = this.zoomAndPanControl.ContentScale;
            this.prevZoomRectSet = true;
        }
        
        // Clears the previous zoom level
        private void ClearPrevZoomRect()
        {
            this.prevZoomRectSet = false;
        }
    }
}
