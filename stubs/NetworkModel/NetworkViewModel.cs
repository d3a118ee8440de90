// Replacement for the NetworkModel assembly's NetworkViewModel, written from MachineBuilder's callers
// (Flowchart, SignalPatternEditor): the nodes and connections of a diagram.
using System.Collections.Specialized;
using Utils;

namespace NetworkModel
{
    public class NetworkViewModel
    {
        private readonly ImpObservableCollection<NodeViewModel> nodes = new ImpObservableCollection<NodeViewModel>();
        private readonly ImpObservableCollection<ConnectionViewModel> connections = new ImpObservableCollection<ConnectionViewModel>();

        public NetworkViewModel()
        {
            connections.CollectionChanged += connections_CollectionChanged;
        }

        public ImpObservableCollection<NodeViewModel> Nodes
        {
            get { return nodes; }
        }

        public ImpObservableCollection<ConnectionViewModel> Connections
        {
            get { return connections; }
        }

        // A connection taken out of the network lets go of its connectors.
        private void connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move || e.OldItems == null)
            {
                return;
            }
            foreach (ConnectionViewModel connection in e.OldItems)
            {
                connection.SourceConnector = null;
                connection.DestConnector = null;
            }
        }
    }
}
