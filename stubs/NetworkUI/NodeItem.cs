// Replacement for the NetworkUI assembly's NodeItem, written from MachineBuilder's callers (Flowchart):
// the container of a node in NetworkView, placed at X, Y; a click selects it, a drag moves it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NetworkUI
{
    public class NodeItem : ContentControl
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(NodeItem),
            new FrameworkPropertyMetadata(0.0, (d, e) => Canvas.SetLeft((UIElement)d, (double)e.NewValue)));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(NodeItem),
            new FrameworkPropertyMetadata(0.0, (d, e) => Canvas.SetTop((UIElement)d, (double)e.NewValue)));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NodeItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        // While true, dragging does not move nodes.
        public static bool cannotDrag = false;

        private NetworkView view;
        private Point lastDragPoint;

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        // A selected node is outlined.
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (IsSelected)
            {
                drawingContext.DrawRectangle(null, new Pen(Brushes.RoyalBlue, 2), new Rect(-3, -3, ActualWidth + 6, ActualHeight + 6));
            }
        }

        // Handled, so that the view does not start panning. Ctrl adds to the selection.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            view = NetworkView.FindView(this);
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 && !IsSelected)
            {
                view.ClearSelection();
            }
            SetCurrentValue(IsSelectedProperty, true);
            lastDragPoint = e.GetPosition(view);
            Focus();
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured || cannotDrag)
            {
                return;
            }
            Point point = e.GetPosition(view);
            SetCurrentValue(XProperty, X + point.X - lastDragPoint.X);
            SetCurrentValue(YProperty, Y + point.Y - lastDragPoint.Y);
            lastDragPoint = point;
        }

        // Not handled: the diagram ends its reordering of outputs on this release.
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }
    }
}
