using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GeneralTools;

namespace LocationSetter
{
    /// <summary>
    /// Places a signal's shapes around the machine's picture: the user draws rectangles, ellipses,
    /// lines, half circles and polygons on a 1050 x 700 canvas, selects, moves, turns and deletes
    /// them. OK hands the shapes, in order, to the user; Cancel leaves the shapes it was given as
    /// they were, since it works on copies.
    /// </summary>
    public partial class SignalLocationSetter : UserControl
    {
        private ISignalLocationSetterUser user;
        private List<SignalShape> shapes = new List<SignalShape>();
        private SignalShape selectedShape;
        // Outline of the selected shape; while drawing, the box being dragged.
        private Rectangle activeShapeBackground;
        // Where a drawing drag started, or the last point of a move drag; null when no drag runs.
        private Point? lastDragPoint;

        public SignalLocationSetter()
        {
            InitializeComponent();
            activeShapeBackground = new Rectangle();
            activeShapeBackground.Stroke = Brushes.DimGray;
            activeShapeBackground.StrokeThickness = 0.5;
            activeShapeBackground.IsHitTestVisible = false;
            Panel.SetZIndex(activeShapeBackground, int.MaxValue);
        }

        /// <summary>
        /// The canvas centre, (525, 350); saved shape positions are measured from it.
        /// </summary>
        public Point getCenter()
        {
            return new Point(drawingCanvas.Width / 2, drawingCanvas.Height / 2);
        }

        /// <summary>
        /// Shows this tool inside workArea, hiding its other children, with the machine's picture
        /// centred on the canvas and copies of the existing shapes at their places.
        /// </summary>
        public void run(Grid workArea, FrameworkElement machineVisual, ISignalLocationSetterUser user, SignalShape[] existing)
        {
            foreach (FrameworkElement ele in workArea.Children)
            {
                ele.Visibility = Visibility.Hidden;
            }
            if (this.Parent != null)
            {
                ((Grid)this.Parent).Children.Remove(this);
            }
            workArea.Children.Add(this);
            Visibility = Visibility.Visible;
            this.user = user;

            drawingCanvas.Children.Clear();
            drawingCanvas.Children.Add(activeShapeBackground);
            activeShapeBackground.Visibility = Visibility.Hidden;
            selectedShape = null;
            if (machineVisual != null)
            {
                // The colour setter leaves the picture on its own canvas, and an element has one parent.
                if (machineVisual.Parent is Panel)
                {
                    ((Panel)machineVisual.Parent).Children.Remove(machineVisual);
                }
                drawingCanvas.Children.Add(machineVisual);
                Canvas.SetLeft(machineVisual, drawingCanvas.Width / 2 - machineVisual.Width / 2);
                Canvas.SetTop(machineVisual, drawingCanvas.Height / 2 - machineVisual.Height / 2);
            }
            shapes.Clear();
            foreach (SignalShape signal in existing)
            {
                shapes.Add(signal.Clone(drawingCanvas));
            }
        }

        #region mouse
        /// <summary>
        /// With the select tool a press on a shape selects it and starts moving it, a press
        /// elsewhere clears the selection; with a drawing tool it starts the box of a new shape.
        /// </summary>
        private void canvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(window);
            lastDragPoint = e.GetPosition(drawingCanvas);
            drawingCanvas.CaptureMouse();
            if (toolSetter.SelectedIndex == 0)
            {
                activation(shapes.Find(s => s.shape == e.OriginalSource));
            }
            else
            {
                activation(null);
                activeShapeBackground.RenderTransform = Transform.Identity;
                drawBox(lastDragPoint.Value, lastDragPoint.Value);
            }
        }

        private void canvasMouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPoint == null)
            {
                return;
            }
            Point point = e.GetPosition(drawingCanvas);
            if (toolSetter.SelectedIndex != 0)
            {
                drawBox(lastDragPoint.Value, point);
            }
            else if (selectedShape != null)
            {
                Canvas.SetLeft(selectedShape.shape, Canvas.GetLeft(selectedShape.shape) + point.X - lastDragPoint.Value.X);
                Canvas.SetTop(selectedShape.shape, Canvas.GetTop(selectedShape.shape) + point.Y - lastDragPoint.Value.Y);
                lastDragPoint = point;
                activeShapeBackgroundActualization();
            }
        }

        /// <summary>
        /// Ends a drag; with a drawing tool the shape is made from the dragged box (a click without
        /// a drag makes none) and selected.
        /// </summary>
        private void canvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (lastDragPoint == null)
            {
                return;
            }
            Point start = lastDragPoint.Value;
            Point end = e.GetPosition(drawingCanvas);
            lastDragPoint = null;
            drawingCanvas.ReleaseMouseCapture();
            if (toolSetter.SelectedIndex == 0)
            {
                return;
            }
            activeShapeBackground.Visibility = Visibility.Hidden;
            if (start == end)
            {
                return;
            }
            SignalShape signal = new SignalShape(shapes.Count, drawingCanvas);
            switch (toolSetter.SelectedIndex)
            {
                case 1:
                    signal.setRectangleShape(start, end);
                    break;
                case 2:
                    signal.setEllipseShape(start, end);
                    break;
                case 3:
                    signal.setLineShape(start, end, (int)lineWidth.Value, LineMath.getStrokeThicknessTranslation(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)));
                    signal.shape.Tag = (PointsInInfinity)infinitySetter.SelectedIndex;
                    break;
                case 4:
                    signal.setSemiCircleShape(start, end);
                    break;
                case 5:
                    signal.setPolygonShape(start, end, (int)vertices.Value);
                    break;
            }
            shapes.Add(signal);
            activation(signal);
        }

        private void drawBox(Point start, Point end)
        {
            activeShapeBackground.Visibility = Visibility.Visible;
            activeShapeBackground.Width = Math.Abs(end.X - start.X);
            activeShapeBackground.Height = Math.Abs(end.Y - start.Y);
            Canvas.SetLeft(activeShapeBackground, Math.Min(start.X, end.X));
            Canvas.SetTop(activeShapeBackground, Math.Min(start.Y, end.Y));
        }
        #endregion

        #region selected shape
        /// <summary>
        /// Selects newActiveShape (null clears the selection) and shows its angle and, for a line,
        /// its ends at infinity.
        /// </summary>
        private void activation(SignalShape newActiveShape)
        {
            if (selectedShape != null)
            {
                Panel.SetZIndex(selectedShape.shape, 0);
            }
            selectedShape = newActiveShape;
            if (selectedShape == null)
            {
                activeShapeBackground.Visibility = Visibility.Hidden;
                return;
            }
            Panel.SetZIndex(selectedShape.shape, int.MaxValue - 1);
            rotation.Value = ((RotateTransform)selectedShape.shape.RenderTransform).Angle;
            if (selectedShape.shape is Line)
            {
                infinitySetter.SelectedIndex = (int)(PointsInInfinity)selectedShape.shape.Tag;
            }
            activeShapeBackgroundActualization();
        }

        private void activeShapeBackgroundActualization()
        {
            activeShapeBackground.Visibility = Visibility.Visible;
            activeShapeBackground.Width = selectedShape.shape.Width;
            activeShapeBackground.Height = selectedShape.shape.Height;
            // The transform is shared, so the outline turns with the shape.
            activeShapeBackground.RenderTransform = selectedShape.shape.RenderTransform;
            Canvas.SetLeft(activeShapeBackground, Canvas.GetLeft(selectedShape.shape));
            Canvas.SetTop(activeShapeBackground, Canvas.GetTop(selectedShape.shape));
        }

        /// <summary>
        /// Turns the selected shape about the centre its RotateTransform was made with.
        /// </summary>
        private void rotationChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (selectedShape != null)
            {
                ((RotateTransform)selectedShape.shape.RenderTransform).Angle = e.NewValue;
            }
        }

        private void infinityChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectedShape != null && selectedShape.shape is Line)
            {
                selectedShape.shape.Tag = (PointsInInfinity)((ComboBox)sender).SelectedIndex;
            }
        }

        private void deleteShape(object sender, RoutedEventArgs e)
        {
            if (selectedShape == null)
            {
                return;
            }
            drawingCanvas.Children.Remove(selectedShape.shape);
            shapes.Remove(selectedShape);
            activation(null);
        }
        #endregion

        private void keyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selected shape, Ctrl+S confirms and Escape cancels.
            if (e.Key == Key.Delete)
            {
                deleteShape(sender, e);
            }
            else if (e.Key == Key.S && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                OK(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                KO(sender, e);
            }
        }

        /// <summary>
        /// Hands the shapes, numbered in their order, to the user and closes.
        /// </summary>
        private void OK(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < shapes.Count; i++)
            {
                shapes[i].order = i;
            }
            user.save(shapes.ToArray());
            KO(sender, e);
        }

        /// <summary>
        /// Closes and shows the work area's other children again. The canvas is emptied, so the
        /// machine's picture and the shapes are free for the colour setter.
        /// </summary>
        private void KO(object sender, RoutedEventArgs e)
        {
            drawingCanvas.Children.Clear();
            Grid parent = (Grid)this.Parent;
            parent.Children.Remove(this);
            foreach (FrameworkElement ele in parent.Children)
            {
                ele.Visibility = Visibility.Visible;
            }
        }
    }
}
