// Replacement for the NetworkUI assembly's ConnectorItem, written from MachineBuilder's callers (Flowchart):
// a connector dot that keeps Hotspot at its centre in NetworkView's coordinates; dragging it drags a
// connection through NetworkView's connection drag events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NetworkUI
{
    public class ConnectorItem : Control
    {
        public static readonly DependencyProperty HotspotProperty = DependencyProperty.Register("Hotspot", typeof(Point), typeof(ConnectorItem),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private NetworkView view;
        // The connection being dragged out of this connector, or null.
        private object connection;

        public ConnectorItem()
        {
            LayoutUpdated += ConnectorItem_LayoutUpdated;
        }

        public Point Hotspot
        {
            get { return (Point)GetValue(HotspotProperty); }
            set { SetValue(HotspotProperty, value); }
        }

        private void ConnectorItem_LayoutUpdated(object sender, EventArgs e)
        {
            NetworkView parentView = NetworkView.FindView(this);
            if (parentView == null)
            {
                return;
            }
            Point centre = TransformToAncestor(parentView).Transform(new Point(ActualWidth / 2, ActualHeight / 2));
            if (centre != Hotspot)
            {
                SetCurrentValue(HotspotProperty, centre);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawEllipse(Brushes.White, new Pen(Brushes.Black, 1), new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2, ActualHeight / 2);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            view = NetworkView.FindView(this);
            // The drag starts on the press itself, unlike NetworkUI, which waits until the mouse
            // has moved past a small threshold.
            connection = view.StartConnectionDrag(DataContext);
            if (connection != null)
            {
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (connection != null)
            {
                view.DragConnection(DataContext, connection, e.GetPosition(view));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        // The drag ends when the capture goes, on release or otherwise.
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (connection == null)
            {
                return;
            }
            object dragged = connection;
            connection = null;
            view.EndConnectionDrag(DataContext, dragged, e.GetPosition(view));
        }
    }
}
