// Replacement for the NetworkUI assembly's NetworkView, written from MachineBuilder's callers (Flowchart):
// draws the connections of ConnectionsSource and, above them, one NodeItem per node of NodesSource, each
// with the DataTemplate its resources give for the item's type; raises the connection drag events.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NetworkUI
{
    public class NetworkView : Control
    {
        public static readonly DependencyProperty NodesSourceProperty = DependencyProperty.Register("NodesSource", typeof(IEnumerable), typeof(NetworkView),
            new FrameworkPropertyMetadata(null, (d, e) => ((NetworkView)d).nodesControl.ItemsSource = (IEnumerable)e.NewValue));
        public static readonly DependencyProperty ConnectionsSourceProperty = DependencyProperty.Register("ConnectionsSource", typeof(IEnumerable), typeof(NetworkView),
            new FrameworkPropertyMetadata(null, (d, e) => ((NetworkView)d).connectionsControl.ItemsSource = (IEnumerable)e.NewValue));

        private readonly Grid root = new Grid();
        private readonly ItemsControl connectionsControl = new ItemsControl();
        private readonly ItemsControl nodesControl = new NodeItemsControl();
        private readonly ContentPresenter feedback = new ContentPresenter();
        // A left press that no node or connector took.
        private bool emptySpacePressed;

        public event EventHandler<ConnectionDragStartedEventArgs> ConnectionDragStarted;
        public event EventHandler<QueryConnectionFeedbackEventArgs> QueryConnectionFeedback;
        public event EventHandler<ConnectionDraggingEventArgs> ConnectionDragging;
        public event EventHandler<ConnectionDragCompletedEventArgs> ConnectionDragCompleted;

        public NetworkView()
        {
            IsClearSelectionOnEmptySpaceClickEnabled = true;
            var canvas = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
            connectionsControl.ItemsPanel = canvas;
            nodesControl.ItemsPanel = canvas;
            var overlay = new Canvas();
            overlay.IsHitTestVisible = false;
            overlay.Children.Add(feedback);
            // Transparent, so that a press on empty space reaches the view.
            root.Background = Brushes.Transparent;
            root.Children.Add(connectionsControl);
            root.Children.Add(nodesControl);
            root.Children.Add(overlay);
            AddLogicalChild(root);
            AddVisualChild(root);
        }

        public IEnumerable NodesSource
        {
            get { return (IEnumerable)GetValue(NodesSourceProperty); }
            set { SetValue(NodesSourceProperty, value); }
        }

        public IEnumerable ConnectionsSource
        {
            get { return (IEnumerable)GetValue(ConnectionsSourceProperty); }
            set { SetValue(ConnectionsSourceProperty, value); }
        }

        // Whether a click on empty space deselects all nodes.
        public bool IsClearSelectionOnEmptySpaceClickEnabled { get; set; }

        // The items of NodesSource whose NodeItem is selected.
        public IList SelectedNodes
        {
            // A new list on every read, so adding to it or removing from it selects nothing,
            // unlike NetworkUI, where this is the nodes control's own SelectedItems.
            get { return nodesControl.Items.Cast<object>().Where(item => ((NodeItem)nodesControl.ItemContainerGenerator.ContainerFromItem(item)).IsSelected).ToList(); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return root;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { root }.GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            emptySpacePressed = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (emptySpacePressed && IsClearSelectionOnEmptySpaceClickEnabled)
            {
                ClearSelection();
            }
            emptySpacePressed = false;
        }

        internal void ClearSelection()
        {
            foreach (object item in nodesControl.Items)
            {
                nodesControl.ItemContainerGenerator.ContainerFromItem(item).SetCurrentValue(NodeItem.IsSelectedProperty, false);
            }
        }

        // The connection the handler gives for a drag out of the connector, or null.
        internal object StartConnectionDrag(object connectorDraggedOut)
        {
            var args = new ConnectionDragStartedEventArgs(connectorDraggedOut);
            if (ConnectionDragStarted != null)
            {
                ConnectionDragStarted(this, args);
            }
            return args.Connection;
        }

        internal void DragConnection(object connectorDraggedOut, object connection, Point point)
        {
            object draggedOver = ConnectorAt(point);
            feedback.Content = null;
            Cursor = null;
            if (draggedOver != null && QueryConnectionFeedback != null)
            {
                var args = new QueryConnectionFeedbackEventArgs(connectorDraggedOut, draggedOver);
                QueryConnectionFeedback(this, args);
                feedback.Content = args.FeedbackIndicator;
                Canvas.SetLeft(feedback, point.X);
                Canvas.SetTop(feedback, point.Y);
                Cursor = args.ConnectionOk ? Cursors.Hand : Cursors.No;
            }
            if (ConnectionDragging != null)
            {
                ConnectionDragging(this, new ConnectionDraggingEventArgs(connection));
            }
        }

        internal void EndConnectionDrag(object connectorDraggedOut, object connection, Point point)
        {
            feedback.Content = null;
            Cursor = null;
            if (ConnectionDragCompleted != null)
            {
                ConnectionDragCompleted(this, new ConnectionDragCompletedEventArgs(connectorDraggedOut, ConnectorAt(point), connection));
            }
        }

        // The view model of the connector at the point, or null.
        private object ConnectorAt(Point point)
        {
            HitTestResult hit = VisualTreeHelper.HitTest(this, point);
            DependencyObject element = hit == null ? null : hit.VisualHit;
            while (element != null && !(element is ConnectorItem))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element == null ? null : ((ConnectorItem)element).DataContext;
        }

        internal static NetworkView FindView(DependencyObject element)
        {
            while (element != null && !(element is NetworkView))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return (NetworkView)element;
        }

        private class NodeItemsControl : ItemsControl
        {
            protected override DependencyObject GetContainerForItemOverride()
            {
                return new NodeItem();
            }

            protected override bool IsItemItsOwnContainerOverride(object item)
            {
                return item is NodeItem;
            }
        }
    }
}
