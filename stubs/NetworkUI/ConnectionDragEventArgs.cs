// Part of the replacement for the NetworkUI assembly, written from MachineBuilder's callers (Flowchart):
// the arguments of NetworkView's connection drag events. Connectors and connections are the view models.

namespace NetworkUI
{
    public class ConnectionDragStartedEventArgs : System.EventArgs
    {
        internal ConnectionDragStartedEventArgs(object connectorDraggedOut)
        {
            ConnectorDraggedOut = connectorDraggedOut;
        }

        public object ConnectorDraggedOut { get; private set; }

        // The connection to drag; left null, the drag does not start.
        public object Connection { get; set; }
    }

    public class QueryConnectionFeedbackEventArgs : System.EventArgs
    {
        internal QueryConnectionFeedbackEventArgs(object connectorDraggedOut, object draggedOverConnector)
        {
            ConnectorDraggedOut = connectorDraggedOut;
            DraggedOverConnector = draggedOverConnector;
            ConnectionOk = true;
        }

        public object ConnectorDraggedOut { get; private set; }

        public object DraggedOverConnector { get; private set; }

        // Shown at the cursor while over the connector.
        public object FeedbackIndicator { get; set; }

        // Sets the cursor while over the connector.
        public bool ConnectionOk { get; set; }
    }

    public class ConnectionDraggingEventArgs : System.EventArgs
    {
        internal ConnectionDraggingEventArgs(object connection)
        {
            Connection = connection;
        }

        public object Connection { get; private set; }
    }

    public class ConnectionDragCompletedEventArgs : System.EventArgs
    {
        internal ConnectionDragCompletedEventArgs(object connectorDraggedOut, object connectorDraggedOver, object connection)
        {
            ConnectorDraggedOut = connectorDraggedOut;
            ConnectorDraggedOver = connectorDraggedOver;
            Connection = connection;
        }

        public object ConnectorDraggedOut { get; private set; }

        // null when dropped on empty space.
        public object ConnectorDraggedOver { get; private set; }

        public object Connection { get; private set; }
    }
}
