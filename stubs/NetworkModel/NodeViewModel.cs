// Replacement for the NetworkModel assembly's NodeViewModel, written from MachineBuilder's callers
// (Flowchart, SignalPatternEditor): a node of the diagram, its place, size, selection and
// connectors.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Utils;

namespace NetworkModel
{
    public class NodeViewModel : ModelBase
    {
        private string name;
        private double x;
        private double y;
        private bool isSelected;
        private Size size;
        private readonly ImpObservableCollection<ConnectorViewModel> inputConnectors = new ImpObservableCollection<ConnectorViewModel>();
        private readonly ImpObservableCollection<ConnectorViewModel> outputConnectors = new ImpObservableCollection<ConnectorViewModel>();

        public NodeViewModel()
        {
            inputConnectors.CollectionChanged += connectors_CollectionChanged;
            outputConnectors.CollectionChanged += connectors_CollectionChanged;
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public double X
        {
            get { return x; }
            set { x = value; OnPropertyChanged("X"); }
        }

        public double Y
        {
            get { return y; }
            set { y = value; OnPropertyChanged("Y"); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        // The drawn size, set by the view.
        public Size Size
        {
            get { return size; }
            set { size = value; OnPropertyChanged("Size"); }
        }

        public ImpObservableCollection<ConnectorViewModel> InputConnectors
        {
            get { return inputConnectors; }
        }

        public ImpObservableCollection<ConnectorViewModel> OutputConnectors
        {
            get { return outputConnectors; }
        }

        // The connections of all its connectors, in and out, each once.
        public List<ConnectionViewModel> AttachedConnections
        {
            get
            {
                var attached = new List<ConnectionViewModel>();
                foreach (ConnectorViewModel connector in inputConnectors.Concat(outputConnectors))
                {
                    foreach (ConnectionViewModel connection in connector.AttachedConnections)
                    {
                        if (!attached.Contains(connection))
                        {
                            attached.Add(connection);
                        }
                    }
                }
                return attached;
            }
        }

        private void connectors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (ConnectorViewModel connector in e.NewItems)
            {
                connector.ParentNode = this;
            }
        }
    }
}
