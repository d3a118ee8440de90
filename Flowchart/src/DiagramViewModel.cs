namespace Flowchart
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using NetworkModel;

    /// <summary>
    /// The Diagram's DataContext, created in Diagram.xaml after the Diagram constructor has
    /// filled its connectorInputs and connectorOutputs: the network of states and what the
    /// diagram and the signal pattern editor do to it.
    /// </summary>
    public class DiagramViewModel
    {
        // The Diagram whose InitializeComponent created this view model.
        private readonly Diagram diagram = Diagram.initializing;
        // The same object as Network.
        public NetworkViewModel network = new NetworkViewModel();

        public DiagramViewModel()
        {
            // The first state; the Diagram numbers the states it creates from 2.
            CreateNode("State 1", new Point(50, 50), false);
        }

        public NetworkViewModel Network
        {
            get { return network; }
        }

        // A state with one input per name in connectorInputs and one output per name in
        // connectorOutputs, in their order (the start output stays last).
        public NodeViewModel CreateNode(string name, Point position, bool centerNode)
        {
            var node = new NodeViewModel();
            node.Name = name;
            node.X = position.X;
            node.Y = position.Y;
            if (centerNode)
            {
                // The size is known once the node is drawn (Diagram.Node_SizeChanged).
                PropertyChangedEventHandler centre = null;
                centre = delegate (object sender, PropertyChangedEventArgs e)
                {
                    if (e.PropertyName != "Size") return;
                    node.PropertyChanged -= centre;
                    node.X -= node.Size.Width / 2;
                    node.Y -= node.Size.Height / 2;
                };
                node.PropertyChanged += centre;
            }
            foreach (string connectorName in diagram.connectorInputs)
            {
                node.InputConnectors.Add(new ConnectorViewModel(connectorName));
            }
            foreach (string connectorName in diagram.connectorOutputs)
            {
                node.OutputConnectors.Add(new ConnectorViewModel(connectorName));
            }
            network.Nodes.Add(node);
            return node;
        }

        // A new connection out of the connector, its loose end at the point.
        public ConnectionViewModel ConnectionDragStarted(ConnectorViewModel draggedOutConnector, Point curDragPoint)
        {
            var connection = new ConnectionViewModel();
            connection.SourceConnector = draggedOutConnector;
            connection.DestConnectorHotspot = curDragPoint;
            network.Connections.Add(connection);
            return connection;
        }

        // No indicator is shown.
        public void QueryConnnectionFeedback(ConnectorViewModel draggedOutConnector, ConnectorViewModel draggedOverConnector, out object feedbackIndicator, out bool connectionOk)
        {
            feedbackIndicator = null;
            connectionOk = IsConnectionOk(draggedOutConnector, draggedOverConnector);
        }

        public void ConnectionDragging(Point curDragPoint, ConnectionViewModel connection)
        {
            connection.DestConnectorHotspot = curDragPoint;
        }

        // Keeps the connection only when it ends on an input. An output has one connection, because
        // scripts are kept by node and output, so the new one replaces the old.
        public bool ConnectionDragCompleted(ConnectionViewModel newConnection, ConnectorViewModel connectorDraggedOut, ConnectorViewModel connectorDraggedOver)
        {
            if (connectorDraggedOver == null || !IsConnectionOk(connectorDraggedOut, connectorDraggedOver))
            {
                network.Connections.Remove(newConnection);
                return false;
            }
            foreach (ConnectionViewModel oldConnection in connectorDraggedOut.AttachedConnections.ToArray())
            {
                if (oldConnection != newConnection)
                {
                    network.Connections.Remove(oldConnection);
                }
            }
            newConnection.DestConnector = connectorDraggedOver;
            return true;
        }

        // From an output to an input, also of the same state.
        private static bool IsConnectionOk(ConnectorViewModel from, ConnectorViewModel to)
        {
            return from.ParentNode.OutputConnectors.Contains(from) && to.ParentNode.InputConnectors.Contains(to);
        }

        public void DeleteNode(NodeViewModel node)
        {
            foreach (ConnectionViewModel connection in node.AttachedConnections)
            {
                network.Connections.Remove(connection);
            }
            network.Nodes.Remove(node);
        }

        public void DeleteConnection(ConnectionViewModel connection)
        {
            network.Connections.Remove(connection);
        }

        // The connection on the output of that name of the state of that name, or null.
        public ConnectionViewModel FindConnection(string nodeName, string connectorName)
        {
            return network.Connections.FirstOrDefault(connection =>
                connection.SourceConnector.ParentNode.Name.Equals(nodeName) && connection.SourceConnector.Name.Equals(connectorName));
        }
    }
}
