// Replacement for the NetworkModel assembly's ConnectorViewModel, written from MachineBuilder's callers
// (Flowchart, SignalPatternEditor): an input or output of a node and the connections on it.
using System.Windows;
using Utils;

namespace NetworkModel
{
    public class ConnectorViewModel : ModelBase
    {
        private string name;
        private NodeViewModel parentNode;
        private Point hotspot;
        private readonly ImpObservableCollection<ConnectionViewModel> attachedConnections = new ImpObservableCollection<ConnectionViewModel>();

        public ConnectorViewModel(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        // Set when the connector is added to a node's InputConnectors or OutputConnectors.
        public NodeViewModel ParentNode
        {
            get { return parentNode; }
            internal set { parentNode = value; OnPropertyChanged("ParentNode"); }
        }

        // Its centre in the diagram's coordinates, kept by the view.
        public Point Hotspot
        {
            get { return hotspot; }
            set { hotspot = value; OnPropertyChanged("Hotspot"); }
        }

        // Kept by ConnectionViewModel.SourceConnector and DestConnector.
        public ImpObservableCollection<ConnectionViewModel> AttachedConnections
        {
            get { return attachedConnections; }
        }

        public bool IsConnectionAttached
        {
            get { return attachedConnections.Count > 0; }
        }
    }
}
