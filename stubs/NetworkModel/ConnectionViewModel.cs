// Replacement for the NetworkModel assembly's ConnectionViewModel, written from MachineBuilder's callers
// (Flowchart, SignalPatternEditor): a connection from an output to an input, its end points and
// its content (the diagram keeps the connection's script there).
using System.ComponentModel;
using System.Windows;

namespace NetworkModel
{
    public class ConnectionViewModel : ModelBase
    {
        private ConnectorViewModel sourceConnector;
        private ConnectorViewModel destConnector;
        private Point sourceConnectorHotspot;
        private Point destConnectorHotspot;

        public ConnectorViewModel SourceConnector
        {
            get { return sourceConnector; }
            set
            {
                Attach(sourceConnector, value, sourceConnector_PropertyChanged);
                sourceConnector = value;
                OnPropertyChanged("SourceConnector");
            }
        }

        public ConnectorViewModel DestConnector
        {
            get { return destConnector; }
            set
            {
                Attach(destConnector, value, destConnector_PropertyChanged);
                destConnector = value;
                OnPropertyChanged("DestConnector");
            }
        }

        // Follows SourceConnector's Hotspot.
        public Point SourceConnectorHotspot
        {
            get { return sourceConnectorHotspot; }
            set { sourceConnectorHotspot = value; OnPropertyChanged("SourceConnectorHotspot"); }
        }

        // Follows DestConnector's Hotspot; set directly while the loose end is dragged.
        public Point DestConnectorHotspot
        {
            get { return destConnectorHotspot; }
            set { destConnectorHotspot = value; OnPropertyChanged("DestConnectorHotspot"); }
        }

        public object Content { get; set; }

        // Moves this connection from the old connector's AttachedConnections to the new one's and
        // follows the new one's Hotspot.
        private void Attach(ConnectorViewModel oldConnector, ConnectorViewModel newConnector, PropertyChangedEventHandler hotspotChanged)
        {
            if (oldConnector != null)
            {
                oldConnector.AttachedConnections.Remove(this);
                oldConnector.PropertyChanged -= hotspotChanged;
            }
            if (newConnector != null)
            {
                newConnector.AttachedConnections.Add(this);
                newConnector.PropertyChanged += hotspotChanged;
                hotspotChanged(newConnector, new PropertyChangedEventArgs("Hotspot"));
            }
        }

        private void sourceConnector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Hotspot")
            {
                SourceConnectorHotspot = ((ConnectorViewModel)sender).Hotspot;
            }
        }

        private void destConnector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Hotspot")
            {
                DestConnectorHotspot = ((ConnectorViewModel)sender).Hotspot;
            }
        }
    }
}
