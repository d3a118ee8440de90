/*
 * A WPF control that draws lines, chained multi-lines and arcs on the screen canvas, lets the user
 * select and recolour them, and shows a background image that can be moved and resized.
 * currentAction holds the mode; toolbar-style handlers and digit keys switch it. A first click on
 * screen creates a Path and hooks draw to MouseMove, each move reshapes it, and a further click
 * ends it. selectedShapeInstance and lastPoint are shared by drawing and selection, and
 * contentForMore hosts the context controls of the current mode. Each add, change and removal of a
 * Path bubbles out as a routed event.
 */
namespace DrawShape
{
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Windows.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Shapes;

    public partial class DrawShapeControl : UserControl
    {
        /// <summary>
        /// These bubble with the affected Path: ShapeAdded on creation and on ComplexShape
        /// assignment, ShapeChanged on every reshape while drawing and on each arc height edit,
        /// ShapeRemoved on Delete and on clear.
        /// </summary>
        public static RoutedEvent ShapeAddedEvent = EventManager.RegisterRoutedEvent("ShapeAdded", RoutingStrategy.Bubble, typeof(ShapeEventHandler), typeof(DrawShapeControl));
        public static RoutedEvent ShapeRemovedEvent = EventManager.RegisterRoutedEvent("ShapeRemoved", RoutingStrategy.Bubble, typeof(ShapeEventHandler), typeof(DrawShapeControl));
        public static RoutedEvent ShapeChangedEvent = EventManager.RegisterRoutedEvent("ShapeChanged", RoutingStrategy.Bubble, typeof(ShapeEventHandler), typeof(DrawShapeControl));
        public delegate void ShapeEventHandler(object sender, ShapeEventArgs e);

        /// <summary>
        /// The add and remove accessors go through AddHandler and RemoveHandler, so these events
        /// use routed-event dispatch and not a delegate field.
        /// </summary>
        public event ShapeEventHandler ShapeAdded
        {
            add
            {
                AddHandler(ShapeAddedEvent, value);
            }
            remove
            {
                RemoveHandler(ShapeAddedEvent, value);
            }
        }

        public event ShapeEventHandler ShapeRemoved
        {
            add
            {
                AddHandler(ShapeRemovedEvent, value);
            }
            remove
            {
                RemoveHandler(ShapeRemovedEvent, value);
            }
        }

        public event ShapeEventHandler ShapeChanged
        {
            add
            {
                AddHandler(ShapeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ShapeChangedEvent, value);
            }
        }

        /// <summary>
        /// The first member, drawLine, is the default value, so a new control starts in line mode.
        /// </summary>
        private enum actionList
        {
            drawLine,
            drawMultiLine,
            drawArc,
            moveBackground,
            select
        }

        /// <summary>
        /// The constructor does not set RoutedEvent; every raiser assigns it in an object
        /// initializer before RaiseEvent.
        /// </summary>
        public class ShapeEventArgs : RoutedEventArgs
        {
            private Path modifiedShape;
            public Path ModifiedShape
            {
                get
                {
                    return modifiedShape;
                }
            }

            public ShapeEventArgs(Path modifiedShape)
                : base()
            {
                this.modifiedShape = modifiedShape;
            }
        }

        private string tempFolder;
        private actionList currentAction;
        /// <summary>
        /// The shape being drawn in drawing modes and the highlighted shape in select mode; it is
        /// cast to Path throughout, and every shape this control creates or accepts is a Path.
        /// </summary>
        private Shape selectedShapeInstance;
        /// <summary>
        /// The anchor click of the drawing in progress; null means no drawing is active.
        /// </summary>
        private Point? lastPoint;
        private Image userBackground;
        /// <summary>
        /// Offset from the background's top-left corner to the point where it was grabbed, kept
        /// constant while dragging.
        /// </summary>
        private Point relativePosition;
        /// <summary>
        /// Exists only while the background is being moved.
        /// </summary>
        private Rectangle userBackgroundBorder;

        private Brush normalShapeBrush = Brushes.Black;
        private Brush selectedShapeBrush = Brushes.MediumVioletRed;

        /// <summary>
        /// tempFolder is the folder where SVG imports write a temporary XAML file before loading it.
        /// </summary>
        public DrawShapeControl(string tempFolder)
        {
            // Clicking anywhere in app moves focus, so a pending text box edit commits through its
            // LostKeyboardFocus handler.
            InitializeComponent();
            this.tempFolder = tempFolder;

            screen.MouseDown += startOrEndDrawing;
            app.KeyDown += keyDown;
            app.MouseDown += moveFocus;
        }

        private void keyDown(object sender, KeyEventArgs e)
        {
            // Typing into a text box must not trigger the digit shortcuts.
            if(e.OriginalSource is TextBox)
            {
                return;
            }
            Key keyPressed = e.Key;
            // When a dead key has been processed, the real key is in DeadCharProcessedKey.
            if (keyPressed == Key.DeadCharProcessed)
            {
                keyPressed = e.DeadCharProcessedKey;
            }
            switch (keyPressed)
            {
                case Key.Delete:
                    if (selectedShapeInstance != null)
                    {
                        // ShapeRemoved is raised while the shape is still on the canvas. During
                        // drawing this removes the shape under construction, and draw then
                        // detaches itself on the next move.
                        ShapeEventArgs newArgs = new ShapeEventArgs((Path)selectedShapeInstance) { RoutedEvent = DrawShapeControl.ShapeRemovedEvent };
                        RaiseEvent(newArgs);
                        screen.Children.Remove(selectedShapeInstance);
                        selectedShapeInstance = null;
                        lastPoint = null;
                    }
                    break;
                // Digits 0 to 9 call the same handlers as the controls, passing screen as sender.
                case Key.D0:
                    clear(screen, e);
                    break;
                case Key.D1:
                    drawLine(screen, e);
                    break;
                case Key.D2:
                    drawMultiLine(screen, e);
                    break;
                case Key.D3:
                    drawArc(screen, e);
                    break;
                case Key.D4:
                    selectShape(screen, e);
                    break;
                case Key.D5:
                    addBackground(screen, e);
                    break;
                case Key.D6:
                    removeBackground(screen, e);
                    break;
                case Key.D7:
                    moveBackground(screen, e);
                    break;
                case Key.D8:
                    setColor(screen, e);
                    break;
                case Key.D9:
                    showInfo(screen, e);
                    break;
            }
        }

        /// <summary>
        /// Each brush is accepted only if it is one of the eight palette Brushes instances,
        /// compared by reference, so an equal-coloured brush built elsewhere is ignored. Existing
        /// shapes keep their stroke until they are next repainted or reselected.
        /// </summary>
        public void setColors(Brush normalShapeBrush, Brush selectedShapeBrush)
        {
            if (normalShapeBrush == Brushes.Black || normalShapeBrush == Brushes.MediumVioletRed || normalShapeBrush == Brushes.WhiteSmoke || 
                normalShapeBrush == Brushes.LightBlue || normalShapeBrush == Brushes.Crimson || normalShapeBrush == Brushes.MidnightBlue ||
                normalShapeBrush == Brushes.Yellow || normalShapeBrush == Brushes.SpringGreen)
            {
                this.normalShapeBrush = normalShapeBrush;
            }
            if (selectedShapeBrush == Brushes.Black || selectedShapeBrush == Brushes.MediumVioletRed || selectedShapeBrush == Brushes.WhiteSmoke ||
                selectedShapeBrush == Brushes.LightBlue || selectedShapeBrush == Brushes.Crimson || selectedShapeBrush == Brushes.MidnightBlue ||
                selectedShapeBrush == Brushes.Yellow || selectedShapeBrush == Brushes.SpringGreen)
            {
                this.selectedShapeBrush = selectedShapeBrush;
            }
        }

        public void setBackground(Image newUserBackground)
        {
            // Any previous background goes first, so a null argument just removes the background.
            removeBackground(null, new RoutedEventArgs(Button.ClickEvent));
            if(newUserBackground == null)
            {
                return;
            }
            userBackground = newUserBackground;
            screen.Children.Add(userBackground);
            Canvas.SetLeft(newUserBackground, 0);
            Canvas.SetTop(newUserBackground, 0);
            // -10 keeps the image under the move border (-8) and under shapes, which keep the
            // default z-index of 0.
            Panel.SetZIndex(userBackground, -10);
        }

        public void setBackground(Image newUserBackground, double width, double height, Point position)
        {
            removeBackground(null, new RoutedEventArgs(Button.ClickEvent));
            if (newUserBackground == null)
            {
                return;
            }
            // Explicit Width and Height are set here, unlike the one-argument overload, which
            // leaves the image at its natural size.
            newUserBackground.Width = width;
            newUserBackground.Height = height;
            userBackground = newUserBackground;
            screen.Children.Add(userBackground);
            Canvas.SetLeft(newUserBackground, position.X);
            Canvas.SetTop(newUserBackground, position.Y);
            Panel.SetZIndex(userBackground, -10);
        }

        public Image getBackground()
        {
            return userBackground;
        }

        public Path[] ComplexShape
        {
            get
            {
                // Only Paths are returned, in canvas order; the background Image and the border
                // Rectangle are skipped.
                List<Path> paths = new List<Path>();
                foreach (Object child in screen.Children)
                {
                    if (child is Path)
                    {
                        paths.Add((Path)child);
                    }
                }
                return paths.ToArray();
            }
            set
            {
                // Clearing raises ShapeRemoved for the old paths before any new one is added.
                clear(this, new RoutedEventArgs(Button.ClickEvent));
                foreach(Path newShape in value)
                {
                    // Hooking select makes assigned paths selectable exactly like drawn ones.
                    newShape.MouseDown += select;
                    screen.Children.Add(newShape);
                    // repaint sets every path, including the incoming one, to normalShapeBrush, so
                    // incoming strokes are replaced.
                    repaint();
                    ShapeEventArgs newArgs = new ShapeEventArgs(newShape) { RoutedEvent = DrawShapeControl.ShapeAddedEvent };
                    RaiseEvent(newArgs);
                }
            }
        }

        /// <summary>
        /// Leaving move mode removes the border and the drag handlers first. Choosing the current
        /// mode again returns early, so a drawing in progress survives.
        /// </summary>
        private void drawLine(object sender, RoutedEventArgs e)
        {
            if (currentAction == actionList.moveBackground)
            {
                unsetBackgroundState();
            }
            if (currentAction == actionList.drawLine)
            {
                return;
            }
            // Restores the normal stroke on any selected shape before its reference is dropped.
            selectedShapeDeactivation();
            currentAction = actionList.drawLine;
            screen.MouseMove -= draw;
            selectedShapeInstance = null;
            lastPoint = null;
        }

        /// <summary>
        /// Same switch sequence as drawLine, for chained lines.
        /// </summary>
        private void drawMultiLine(object sender, RoutedEventArgs e)
        {
            if(currentAction == actionList.moveBackground)
            {
                unsetBackgroundState();
            }
            if (currentAction == actionList.drawMultiLine)
            {
                return;
            }
            selectedShapeDeactivation();
            currentAction = actionList.drawMultiLine;
            screen.MouseMove -= draw;
            selectedShapeInstance = null;
            lastPoint = null;
        }

        /// <summary>
        /// Same switch sequence as drawLine, for arcs.
        /// </summary>
        private void drawArc(object sender, RoutedEventArgs e)
        {
            if (currentAction == actionList.moveBackground)
            {
                unsetBackgroundState();
            }
            if (currentAction == actionList.drawArc)
            {
                return;
            }
            selectedShapeDeactivation();
            currentAction = actionList.drawArc;
            screen.MouseMove -= draw;
            selectedShapeInstance = null;
            lastPoint = null;
        }

        /// <summary>
        /// Click state machine. Clicks on shapes in select mode and on the background image in move
        /// mode are marked handled by their own handlers and never reach this method.
        /// </summary>
        private void startOrEndDrawing(object sender, MouseButtonEventArgs e)
        {
            if (currentAction == actionList.moveBackground)
            {
                // An empty-canvas click leaves move mode for select mode.
                selectShape(sender, e);
                return;
            }
            if(currentAction == actionList.select)
            {
                selectedShapeDeactivation();
                return;
            }
            // Clicking again on the anchor without moving ends the drawing; for multi-lines this
            // is how a chain is finished.
            if (lastPoint != null && lastPoint == e.GetPosition(screen))
            {
                screen.MouseMove -= draw;
                selectedShapeInstance = null;
                lastPoint = null;
            }
            else if (lastPoint == null)
            {
                lastPoint = e.GetPosition(screen);
                createNewShape((Point)lastPoint);
                // Removing before adding keeps draw from being subscribed twice.
                screen.MouseMove -= draw;
                screen.MouseMove += draw;
            }
            else if (currentAction == actionList.drawMultiLine)
            {
                // Each later multi-line click starts a new segment at the click point, so segments
                // chain and the previous one stays as drawn.
                lastPoint = e.GetPosition(screen);
                createNewShape((Point)lastPoint);
            }
            else
            {
                // The second click of a line or arc fixes the shape.
                screen.MouseMove -= draw;
                selectedShapeInstance = null;
                lastPoint = null;
            }
        }

        private void draw(object sender, MouseEventArgs e)
        {
            // Guards against a drawing cancelled elsewhere (clear, Delete, mode switch) by
            // detaching itself.
            if(selectedShapeInstance == null || lastPoint == null)
            {
                lastPoint = null;
                selectedShapeInstance = null;
                screen.MouseMove -= draw;
                return;
            }
            Point currentPoint = e.GetPosition(screen);
            PathFigure newLineConfiguration = ((PathGeometry)((Path)selectedShapeInstance).Data).Figures[0];

            if (newLineConfiguration.Segments[0] is LineSegment)
            {
                // The box spans both points plus one unit on each side, so the two-unit stroke is
                // not clipped. Example: anchor (10,20), cursor (40,5) gives width 32, height 17,
                // left 9, top 4, and the branch below sets start (1,16) and end (31,1).
                selectedShapeInstance.Width = Math.Abs(currentPoint.X - ((Point)this.lastPoint).X) + 2;
                selectedShapeInstance.Height = Math.Abs(currentPoint.Y - ((Point)this.lastPoint).Y) + 2;
                Canvas.SetLeft(selectedShapeInstance, Math.Min(currentPoint.X - 1, ((Point)this.lastPoint).X - 1));
                Canvas.SetTop(selectedShapeInstance, Math.Min(currentPoint.Y - 1, ((Point)this.lastPoint).Y - 1));
                // The figure always runs from the left edge to the right; the branches only choose
                // which diagonal it follows.
                if (currentPoint.X > ((Point)lastPoint).X)
                {
                    if (currentPoint.Y > ((Point)lastPoint).Y)
                    {
                        newLineConfiguration.StartPoint = new Point(1, 1);
                        ((LineSegment)newLineConfiguration.Segments[0]).Point = new Point(selectedShapeInstance.Width - 1, selectedShapeInstance.Height - 1);
                    }
                    else
                    {
                        newLineConfiguration.StartPoint = new Point(1, selectedShapeInstance.Height - 1);
                        ((LineSegment)newLineConfiguration.Segments[0]).Point = new Point(selectedShapeInstance.Width - 1, 1);
                    }
                }
                else
                {
                    if (currentPoint.Y > ((Point)lastPoint).Y)
                    {
                        newLineConfiguration.StartPoint = new Point(1, selectedShapeInstance.Height - 1);
                        ((LineSegment)newLineConfiguration.Segments[0]).Point = new Point(selectedShapeInstance.Width - 1, 1);
                    }
                    else
                    {
                        newLineConfiguration.StartPoint = new Point(1, 1);
                        ((LineSegment)newLineConfiguration.Segments[0]).Point = new Point(selectedShapeInstance.Width - 1, selectedShapeInstance.Height - 1);
                    }
                }
            }
            else if (newLineConfiguration.Segments[0] is ArcSegment)
            {
                Point start = (Point)lastPoint;
                double tetiva = Math.Sqrt((start.X - currentPoint.X) * (((Point)lastPoint).X - currentPoint.X) + (((Point)lastPoint).Y - currentPoint.Y) * (((Point)lastPoint).Y - currentPoint.Y));
                // A zero chord moves the cursor one unit right so computeArcInfo never divides by
                // zero.
                if (tetiva == 0)
                {
                    tetiva = 1;
                    currentPoint.X += 1;
                }
                // Radius is half the chord, giving a semicircle, and the same value is passed as
                // the arc height.
                double radius = Math.Round(tetiva / 2, 2);
                ((ArcSegment)newLineConfiguration.Segments[0]).Size = new Size(radius, radius);
                ArcInfo info = computeArcInfo((Point)this.lastPoint, currentPoint, radius);

                selectedShapeInstance.Width = info.Width + 2;
                selectedShapeInstance.Height = info.Height + 2;
                // Offsets the box so the relative endpoints land on the clicked points. Example:
                // anchor (0,0), cursor (100,0) gives radius 50, width 102, height 52, left -1, top
                // -51, so the start (1,51) lands back on (0,0).
                Canvas.SetLeft(selectedShapeInstance, Math.Min(currentPoint.X - Math.Min(info.RelativeX.X, info.RelativeY.X) - 1, 
                    ((Point)this.lastPoint).X - Math.Min(info.RelativeX.X, info.RelativeY.X) - 1));
                Canvas.SetTop(selectedShapeInstance, Math.Min(currentPoint.Y - Math.Min(info.RelativeX.Y, info.RelativeY.Y) - 1,
                    ((Point)this.lastPoint).Y - Math.Min(info.RelativeX.Y, info.RelativeY.Y) - 1));
                newLineConfiguration.StartPoint = new Point(info.RelativeX.X + 1, info.RelativeX.Y + 1);
                ((ArcSegment)newLineConfiguration.Segments[0]).Point = new Point(info.RelativeY.X + 1, info.RelativeY.Y + 1);
            }
            // Fires on every mouse move while drawing.
            ShapeEventArgs newArgs = new ShapeEventArgs((Path)selectedShapeInstance) { RoutedEvent = DrawShapeControl.ShapeChangedEvent };
            RaiseEvent(newArgs);
        }

        /// <summary>
        /// Every shape is one PathFigure with one segment; the segment type, line or arc, is how
        /// draw and selectedShapeActivation tell shapes apart.
        /// </summary>
        private void createNewShape(Point position)
        {
            selectedShapeInstance = new Path();
            PathFigure newLineConfiguration = new PathFigure();
            switch (currentAction)
            {
                case actionList.drawLine:
                case actionList.drawMultiLine:
                    // Both points start at (1,1), the one-unit margin that draw keeps.
                    newLineConfiguration.StartPoint = new Point(1, 1);
                    newLineConfiguration.Segments.Add(new LineSegment(new Point(1, 1), true));
                    break;
                case actionList.drawArc:
                    newLineConfiguration.StartPoint = new Point(1, 1);
                    // The initial size and sweep are placeholders that the first mouse move
                    // replaces.
                    newLineConfiguration.Segments.Add(new ArcSegment(new Point(1, 1), new Size(100, 100), 0, false, SweepDirection.Clockwise, true));
                    break;
                default:
                    // Modes that do not draw create nothing; draw, if hooked, finds the nulls and
                    // detaches itself.
                    selectedShapeInstance = null;
                    lastPoint = null;
                    return;
            }
            PathGeometry pg = new PathGeometry();
            pg.Figures.Add(newLineConfiguration);
            ((Path)selectedShapeInstance).Data = pg;
            selectedShapeInstance.Width = 2;
            selectedShapeInstance.Height = 2;
            selectedShapeInstance.Stroke = normalShapeBrush;
            selectedShapeInstance.StrokeThickness = 2;
            screen.Children.Add(selectedShapeInstance);
            // The two-unit box is centred on the click.
            Canvas.SetLeft(selectedShapeInstance, position.X - 1);
            Canvas.SetTop(selectedShapeInstance, position.Y - 1);
            // Lets the shape be picked later in select mode.
            selectedShapeInstance.MouseDown += select;
            ShapeEventArgs newArgs = new ShapeEventArgs((Path)selectedShapeInstance) { RoutedEvent = DrawShapeControl.ShapeAddedEvent };
            RaiseEvent(newArgs);
        }

        private void selectShape(object sender, RoutedEventArgs e)
        {
            // Clears the context panel even when select mode is already active.
            contentForMore.Children.Clear();
            if (currentAction == actionList.moveBackground)
            {
                unsetBackgroundState();
            }
            if (currentAction == actionList.select)
            {
                return;
            }
            currentAction = actionList.select;
            screen.MouseMove -= draw;
            selectedShapeInstance = null;
            lastPoint = null;
        }

        private void select(object sender, MouseButtonEventArgs e)
        {
            // Clicks on shapes in drawing modes fall through to the canvas handler unchanged.
            if (currentAction != actionList.select)
            {
                return;
            }
            if (selectedShapeInstance != null)
            {
                selectedShapeInstance.Stroke = normalShapeBrush;
            }
            selectedShapeInstance = (Shape)sender;
            // Stops the click from bubbling to startOrEndDrawing, which would deselect the shape
            // at once in select mode.
            e.Handled = true;
            selectedShapeActivation();
        }

        private void selectedShapeActivation()
        {
            // Calling this outside select mode only drops the references.
            if (selectedShapeInstance == null || currentAction != actionList.select)
            {
                selectedShapeInstance = null;
                lastPoint = null;
                return;
            }
            selectedShapeInstance.Stroke = selectedShapeBrush;
            contentForMore.Children.Clear();

            // Only arcs get an editor; line selections just show an empty context panel.
            PathFigure selectedLineConfiguration = ((PathGeometry)((Path)selectedShapeInstance).Data).Figures[0];
            if (selectedLineConfiguration.Segments[0] is ArcSegment)
            {
                createArcSizeChanger((Path)selectedShapeInstance);
            }
        }

        private void selectedShapeDeactivation()
        {
            if (selectedShapeInstance == null)
            {
                return;
            }
            contentForMore.Children.Clear();
            selectedShapeInstance.Stroke = normalShapeBrush;
            selectedShapeInstance = null;
            lastPoint = null;
        }

        /// <summary>
        /// Builds the arc height editor. The text box's Tag holds the path, so arcHeightChanged
        /// finds the right shape even after the selection changes.
        /// </summary>
        private void createArcSizeChanger(Path chosenShape)
        {
            PathFigure selectedLineConfiguration = ((PathGeometry)chosenShape.Data).Figures[0];
            contentForMore.Children.Clear();
            Label label = new Label();
            label.Content = "Arc size:";
            label.Foreground = Brushes.Lavender;
            label.Margin = new Thickness(2, 0, 0, 0);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            contentForMore.Children.Add(label);

            TextBox arcSize = new TextBox();
            arcSize.Foreground = Brushes.Navy;
            arcSize.Margin = new Thickness(60, 0, 0, 0);
            arcSize.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            arcSize.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            arcSize.Width = 90;
            arcSize.Tag = chosenShape;
            arcSize.LostKeyboardFocus += arcHeightChanged;
            arcSize.KeyDown += enterPressed;
            contentForMore.Children.Add(arcSize);
            ArcSegment arcSegment = (ArcSegment)selectedLineConfiguration.Segments[0];
                
            // Chord between the figure's two points; the arc height shown is r minus the square
            // root of (r squared minus chord squared over 4).
            double tetiva = Math.Sqrt((arcSegment.Point.X - selectedLineConfiguration.StartPoint.X) * (arcSegment.Point.X - selectedLineConfiguration.StartPoint.X) + (arcSegment.Point.Y - selectedLineConfiguration.StartPoint.Y) * (arcSegment.Point.Y - selectedLineConfiguration.StartPoint.Y));
            double polumer = arcSegment.Size.Width;
            // A radius below half the chord is raised to it so the square root's argument stays
            // non-negative.
            if(polumer < tetiva / 2)
            {
                polumer = tetiva / 2;
            }
            // Example: chord 100, radius 62.5 gives 62.5 minus 37.5, so 25.
            double result = Math.Round(polumer - Math.Sqrt(polumer * polumer - tetiva * tetiva / 4), 2);
            arcSize.Text = result.ToString();
        }

        /// <summary>
        /// Runs when the text box loses focus, after Enter or a click elsewhere, so the edit is
        /// applied once and not per keystroke.
        /// </summary>
        private void arcHeightChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            Path affectedPath = (((TextBox)sender).Tag as Path);
            PathFigure affectedLineConfiguration = ((PathGeometry)affectedPath.Data).Figures[0];
            double tetiva = Math.Sqrt((((ArcSegment)affectedLineConfiguration.Segments[0]).Point.X - affectedLineConfiguration.StartPoint.X) * (((ArcSegment)affectedLineConfiguration.Segments[0]).Point.X - affectedLineConfiguration.StartPoint.X) + (((ArcSegment)affectedLineConfiguration.Segments[0]).Point.Y - affectedLineConfiguration.StartPoint.Y) * (((ArcSegment)affectedLineConfiguration.Segments[0]).Point.Y - affectedLineConfiguration.StartPoint.Y));
            double polumer = ((ArcSegment)affectedLineConfiguration.Segments[0]).Size.Width;
            if (polumer < tetiva / 2)
            {
                polumer = tetiva / 2;
            }
            // Current arc height, used to restore the text on bad input.
            double originalResult = Math.Round(polumer - Math.Sqrt(polumer * polumer - tetiva * tetiva / 4), 2);

            double newArcHeight;
            // A parse failure leaves 0, which the check below rejects like any non-positive value.
            Double.TryParse(((TextBox)sender).Text, out newArcHeight);
            if (newArcHeight <= 0)
            {
                ((TextBox)sender).Text = originalResult.ToString();
                return;
            }
            newArcHeight = Math.Round(newArcHeight, 2);
                
            Point affectedCoordinates = new Point(Canvas.GetLeft(affectedPath), Canvas.GetTop(affectedPath));
            // Figure points are relative to the path's box, so they are shifted into canvas
            // coordinates to keep the endpoints fixed while the box is rebuilt.
            Point enhancedStartPoint = new Point(affectedCoordinates.X + affectedLineConfiguration.StartPoint.X, affectedCoordinates.Y + affectedLineConfiguration.StartPoint.Y);
            Point enhancedEndPoint = new Point(affectedCoordinates.X + ((ArcSegment)affectedLineConfiguration.Segments[0]).Point.X, affectedCoordinates.Y + ((ArcSegment)affectedLineConfiguration.Segments[0]).Point.Y);
            // The cap is a semicircle: an arc height above half the chord cannot be reached with
            // these endpoints.
            if(newArcHeight > tetiva / 2)
            {
                newArcHeight = Math.Round(tetiva / 2, 2);
                MessageBox.Show("The maximum value for size of this arc is: " + newArcHeight);
            }
            ArcInfo info = computeArcInfo(enhancedStartPoint, enhancedEndPoint, newArcHeight);

            // Radius from chord and arc height; example: height 25, chord 100 gives 12.5 plus
            // 10000/200, so 62.5.
            double newRadius = newArcHeight / 2 + (tetiva*tetiva)/(8*newArcHeight);
            ((ArcSegment)affectedLineConfiguration.Segments[0]).Size = new Size(newRadius, newRadius);
            affectedPath.Width = info.Width + 2;
            affectedPath.Height = info.Height + 2;
            // Same placement as in draw, with the stored endpoints standing in for the clicks.
            Canvas.SetLeft(affectedPath, Math.Min(enhancedStartPoint.X - Math.Min(info.RelativeX.X, info.RelativeY.X) - 1, 
                enhancedEndPoint.X - Math.Min(info.RelativeX.X, info.RelativeY.X) - 1));
            Canvas.SetTop(affectedPath, Math.Min(enhancedStartPoint.Y - Math.Min(info.RelativeX.Y, info.RelativeY.Y) - 1, 
                enhancedEndPoint.Y - Math.Min(info.RelativeX.Y, info.RelativeY.Y) - 1));
            affectedLineConfiguration.StartPoint = new Point(info.RelativeX.X + 1, info.RelativeX.Y + 1);
            ((ArcSegment)affectedLineConfiguration.Segments[0]).Point = new Point(info.RelativeY.X + 1, info.RelativeY.Y + 1);

            ((TextBox)sender).Text = newArcHeight.ToString();
            // ShapeChanged fires even when the value is unchanged.
            ShapeEventArgs newArgs = new ShapeEventArgs(affectedPath) { RoutedEvent = DrawShapeControl.ShapeChangedEvent };
            RaiseEvent(newArgs);
        }

        private void addBackground(object sender, RoutedEventArgs e)
        {
            // Deselects first, so the context panel and stroke are reset whatever happens next.
            selectedShapeDeactivation();
            System.IO.Stream myStream = null;
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Multiselect = false;
            openFileDlg.Filter = "All image files (*.png,*.jpg,*.jpeg,*.jpe,*.jfif,*.gif,*.tif,*.tiff,*.ico)|*.png;*.jpg;*.jpeg;*.jpe;*.jfif;*.gif;*.tif;*.tiff;*.ico" +
                "|Vector image files (*.svg)|*.svg|All files (*.*)|*.*";
            // ShowDialog returns bool?; the cast reads the user's choice.
            if ((bool)openFileDlg.ShowDialog())
            {
                try
                {
                    // The dialog's stream only confirms the file can be opened and is closed in
                    // the finally block; decoding reads the file again by name.
                    if ((myStream = openFileDlg.OpenFile()) != null)
                    {
                        // Runs before decoding, so a file that fails to decode still leaves the
                        // canvas without a background.
                        removeBackground(sender, e);
                        ImageSource newImage;
                        // Only a name ending in ".svg", in any case, goes through the SVG converter.
                        // Everything else is decoded as a bitmap.
                        if (!openFileDlg.FileName.Substring(openFileDlg.FileName.Length - 4).Equals(".svg", StringComparison.OrdinalIgnoreCase))
                        {
                            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                            System.IO.FileStream stream = System.IO.File.OpenRead(openFileDlg.FileName);
                            try
                            {
                                image.BeginInit();
                                // OnLoad decodes the whole image during EndInit, which lets the
                                // file stream be closed right afterwards.
                                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                image.StreamSource = stream;
                                image.EndInit();
                            }
                            finally
                            {
                                stream.Close();
                            }
                            newImage = image;
                        }
                        else
                        {
                            SharpVectors.Renderers.Wpf.WpfDrawingSettings settings = new SharpVectors.Renderers.Wpf.WpfDrawingSettings();
                            settings.IncludeRuntime = false;
                            settings.TextAsGeometry = true;
                            // SharpVectors writes the converted drawing as a XAML file in
                            // tempFolder; it is loaded as a DrawingGroup and deleted.
                            string miniPathName = tempFolder + "/Temp_DrawBc_loadedImage.xaml";
                            SharpVectors.Converters.FileSvgConverter converter = new SharpVectors.Converters.FileSvgConverter(settings);
                            if(converter.Convert(openFileDlg.FileName, miniPathName))
                            {
                                using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(miniPathName))
                                {
                                    DrawingGroup drawings = (DrawingGroup)System.Windows.Markup.XamlReader.Load(reader);
                                    newImage = new DrawingImage(drawings);
                                }
                                System.IO.File.Delete(miniPathName);
                            }
                            else
                            {
                                miniPathName = null;
                                // A failed conversion throws so it reaches the shared error
                                // message below.
                                throw new System.IO.FileFormatException();
                            }
                        }
                        // No Width or Height is set, so the image shows at its natural size until
                        // moveBackground fixes the current size.
                        userBackground = new Image();
                        userBackground.Source = newImage;
                        screen.Children.Add(userBackground);
                        Panel.SetZIndex(userBackground, -10);
                        Canvas.SetLeft(userBackground, 0);
                        Canvas.SetTop(userBackground, 0);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("We are sorry, but image cannot be read. Please make sure, that you select image file.");
                }
                finally
                {
                    if(myStream != null)
                    {
                        myStream.Close();
                    }
                }
            }
        }

        private void removeBackground(object sender, RoutedEventArgs e)
        {
            // A null background makes this a no-op, so setBackground can call it unconditionally.
            if (userBackground != null)
            {
                selectedShapeDeactivation();
                if (currentAction == actionList.moveBackground)
                {
                    // Leaving move mode through selectShape also removes the border and the drag
                    // handlers before the image goes.
                    selectShape(sender, e);
                }
                screen.Children.Remove(userBackground);
                userBackground = null;
            }
        }

        /// <summary>
        /// Builds the width and height editors for move mode.
        /// </summary>
        private void resizeBackground()
        {
            contentForMore.Children.Clear();
            Label label = new Label();
            label.Content = "Width:";
            label.Foreground = Brushes.Lavender;
            label.Margin = new Thickness(2, 0, 0, 0);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            contentForMore.Children.Add(label);
            Label label2 = new Label();
            label2.Content = "Height:";
            label2.Foreground = Brushes.Lavender;
            label2.Margin = new Thickness(150, 0, 0, 0);
            label2.VerticalAlignment = VerticalAlignment.Center;
            label2.HorizontalAlignment = HorizontalAlignment.Left;
            contentForMore.Children.Add(label2);

            // Binding to Width and Height with the current culture keeps both boxes in step with
            // proportional resizing, in the same number format that TryParse reads.
            Binding widthRead = new Binding("Width");
            widthRead.Source = userBackground;
            widthRead.ConverterCulture = System.Globalization.CultureInfo.CurrentCulture;
            TextBox widthTextBox = new TextBox();
            widthTextBox.Foreground = System.Windows.Media.Brushes.Navy;
            widthTextBox.Margin = new System.Windows.Thickness(50, 0, 0, 0);
            widthTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            widthTextBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            widthTextBox.Width = 90;
            widthTextBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, widthRead);
            widthTextBox.LostKeyboardFocus += userBackgroundWidthChanged;
            widthTextBox.KeyDown += enterPressed;
            contentForMore.Children.Add(widthTextBox);
            Binding heightRead = new Binding("Height");
            heightRead.Source = userBackground;
            heightRead.ConverterCulture = System.Globalization.CultureInfo.CurrentCulture;
            TextBox heightTextBox = new TextBox();
            heightTextBox.Foreground = System.Windows.Media.Brushes.Navy;
            heightTextBox.Margin = new System.Windows.Thickness(200, 0, 0, 0);
            heightTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            heightTextBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            heightTextBox.Width = 90; 
            heightTextBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, heightRead);
            heightTextBox.LostKeyboardFocus += userBackgroundHeightChanged;
            heightTextBox.KeyDown += enterPressed;
            contentForMore.Children.Add(heightTextBox);
        }

        private void userBackgroundWidthChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(userBackground != null)
            {
                double newWidth;
                Double.TryParse(((TextBox)sender).Text, out newWidth);
                // A parse failure gives 0, so invalid or non-positive input restores the current
                // width.
                if (newWidth <= 0)
                {
                    ((TextBox)sender).Text = userBackground.Width.ToString();
                    return;
                }
                newWidth = Math.Round(newWidth, 2);

                // The aspect ratio is kept: 400x300 with new width 200 gives ratio 0.5 and height
                // 150.
                double shrinkOrIncrease = newWidth / userBackground.Width;
                double newHeight = userBackground.Height * shrinkOrIncrease;
                
                userBackground.Width = newWidth;
                userBackground.Height = newHeight;
                borderActualization();
            }
        }

        private void userBackgroundHeightChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (userBackground != null)
            {
                double newHeight;
                Double.TryParse(((TextBox)sender).Text, out newHeight);
                if (newHeight <= 0)
                {
                    ((TextBox)sender).Text = userBackground.Height.ToString();
                    return;
                }
                newHeight = Math.Round(newHeight, 2);

                // Mirror of the width handler: height 150 on 400x300 gives ratio 0.5 and width
                // 200.
                double shrinkOrIncrease = newHeight / userBackground.Height;
                double newWidth = userBackground.Width * shrinkOrIncrease;

                userBackground.Height = newHeight;
                userBackground.Width = newWidth;
                borderActualization();
            }
        }

        private void moveBackground(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a background or when move mode is already active.
            if(userBackground != null && currentAction != actionList.moveBackground)
            {
                // Image Width and Height are NaN unless set; fixing the rendered size gives the
                // ratio math, the bindings and the border real numbers.
                userBackground.Width = userBackground.ActualWidth;
                userBackground.Height = userBackground.ActualHeight;
                resizeBackground();
                currentAction = actionList.moveBackground;
                selectedShapeDeactivation();
                borderActivation();
                // Dragging starts from a press on the image itself.
                userBackground.MouseDown += initDragging;
            }
        }

        private void initDragging(object sender, MouseButtonEventArgs e)
        {
            // Example: image left at 100, press at x 130 gives an offset of 30.
            relativePosition = new Point(e.GetPosition(screen).X - Canvas.GetLeft(userBackground),
                e.GetPosition(screen).Y - Canvas.GetTop(userBackground));
            // Keeps the press from reaching startOrEndDrawing, which would leave move mode.
            e.Handled = true;
            // Detaches until drop so one press starts only one drag.
            userBackground.MouseDown -= initDragging;
            // Tracking moves on app, not on the image, keeps the drag going when the cursor
            // outruns the image.
            app.MouseMove += drag;
            userBackground.MouseUp += drop;
        }

        private void drag(object sender, MouseEventArgs e)
        {
            // Keeps the grab offset: with offset 30 and the cursor at x 200, left becomes 170.
            Canvas.SetLeft(userBackground, e.GetPosition(screen).X - relativePosition.X);
            Canvas.SetTop(userBackground, e.GetPosition(screen).Y - relativePosition.Y);
            borderActualization();
        }

        private void drop(object sender, MouseButtonEventArgs e)
        {
            // Re-arms dragging for the next press and removes the move and release handlers.
            userBackground.MouseDown += initDragging;
            app.MouseMove -= drag;
            userBackground.MouseUp -= drop;
        }

        private void borderActivation()
        {
            userBackgroundBorder = new Rectangle();
            userBackgroundBorder.StrokeThickness = 3;
            userBackgroundBorder.Stroke = Brushes.Black;
            screen.Children.Add(userBackgroundBorder);
            // -8 places the border above the background (-10) and below shapes.
            Panel.SetZIndex(userBackgroundBorder, -8);
            borderActualization();
        }

        private void borderDeactivation()
        {
            if (userBackgroundBorder != null)
            {
                screen.Children.Remove(userBackgroundBorder);
                userBackgroundBorder = null;
            }
        }

        private void borderActualization()
        {
            if (userBackgroundBorder != null)
            {
                // Copies the explicit size set in moveBackground, so the border frames the image
                // exactly.
                userBackgroundBorder.Width = userBackground.Width;
                userBackgroundBorder.Height = userBackground.Height;
                Canvas.SetLeft(userBackgroundBorder, Canvas.GetLeft(userBackground));
                Canvas.SetTop(userBackgroundBorder, Canvas.GetTop(userBackground));
            }
        }

        private void unsetBackgroundState()
        {
            // Mode is not changed here; each caller sets the next mode afterwards.
            contentForMore.Children.Clear();
            borderDeactivation();
            if (userBackground != null)
            {
                userBackground.MouseDown -= initDragging;
                app.MouseMove -= drag;
                userBackground.MouseUp -= drop;
            }
        }

        private void setColor(object sender, RoutedEventArgs e)
        {
            // Leaves move mode before the context panel is rebuilt.
            if (currentAction == actionList.moveBackground)
            {
                selectShape(sender, e);
            }
            selectedShapeDeactivation();
            contentForMore.Children.Clear();
            Label allShapes = new Label();
            allShapes.Content = "All shapes:";
            allShapes.Foreground = Brushes.Lavender;
            allShapes.Margin = new Thickness(2, 2, 0, 0);
            allShapes.VerticalAlignment = VerticalAlignment.Top;
            allShapes.HorizontalAlignment = HorizontalAlignment.Left;
            contentForMore.Children.Add(allShapes);
            Label selectedShape = new Label();
            selectedShape.Content = "Selected shape:";
            selectedShape.Foreground = Brushes.Lavender;
            selectedShape.Margin = new Thickness(2, 0, 0, 3);
            selectedShape.VerticalAlignment = VerticalAlignment.Bottom;
            selectedShape.HorizontalAlignment = HorizontalAlignment.Left;
            contentForMore.Children.Add(selectedShape);

            // Two rows of the same eight swatches, 25 units apart from x 100: the top row sets the
            // brush for all shapes, the bottom row the brush for the selected shape.
            createColorButtons(Brushes.Black, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(100, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.Black, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(100, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.MediumVioletRed, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(125, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.MediumVioletRed, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(125, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.WhiteSmoke, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(150, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.WhiteSmoke, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(150, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.LightBlue, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(175, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.LightBlue, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(175, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.Crimson, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(200, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.Crimson, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(200, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.MidnightBlue, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(225, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.MidnightBlue, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(225, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.Yellow, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(250, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.Yellow, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(250, 0, 0, 5), changeSelectedColor);
            createColorButtons(Brushes.SpringGreen, VerticalAlignment.Top, HorizontalAlignment.Left, new Thickness(275, 4, 0, 0), changeNormalColor);
            createColorButtons(Brushes.SpringGreen, VerticalAlignment.Bottom, HorizontalAlignment.Left, new Thickness(275, 0, 0, 5), changeSelectedColor);
        }

        private void createColorButtons(Brush color, VerticalAlignment vertAlign, HorizontalAlignment horAlign, Thickness margin, RoutedEventHandler clickEvent)
        {
            Button newButton = new Button();
            // The swatch background is the very brush the click handlers read back and apply.
            newButton.Background = color;
            newButton.BorderBrush = Brushes.Lavender;
            newButton.BorderThickness = new Thickness(2);
            newButton.VerticalAlignment = vertAlign;
            newButton.HorizontalAlignment = horAlign;
            newButton.Width = 20;
            newButton.Height = 20;
            newButton.Margin = margin;
            newButton.Click += clickEvent;
            contentForMore.Children.Add(newButton);
        }

        private void repaint()
        {
            // Every path gets the normal brush first; the selected one is then overridden.
            foreach(Object child in screen.Children)
            {
                if(child is Path)
                {
                    ((Path)child).Stroke = normalShapeBrush;
                }
            }
            if (selectedShapeInstance != null)
            {
                selectedShapeInstance.Stroke = selectedShapeBrush;
            }
        }

        private void changeNormalColor(object sender, RoutedEventArgs e)
        {
            // The swatch's background brush becomes the brush for all shapes, and every path is
            // restroked.
            normalShapeBrush = ((Button)sender).Background;
            repaint();
        }

        private void changeSelectedColor(object sender, RoutedEventArgs e)
        {
            selectedShapeBrush = ((Button)sender).Background;
            // Only the selected shape shows this brush, so nothing else needs repainting.
            if (selectedShapeInstance != null)
            {
                selectedShapeInstance.Stroke = selectedShapeBrush;
            }
        }

        private void showInfo(object sender, RoutedEventArgs e)
        {
            // Leaves move mode before hiding the canvas, so no drag stays active while the
            // information view is shown.
            if (currentAction == actionList.moveBackground)
            {
                selectShape(sender, e);
            }
            // The canvas, the option controls and the context area are hidden together; hideInfo
            // restores all four visibilities.
            screen.Visibility = System.Windows.Visibility.Collapsed;
            options.Visibility = System.Windows.Visibility.Collapsed;
            spaceForMore.Visibility = System.Windows.Visibility.Collapsed;
            informations.Visibility = System.Windows.Visibility.Visible;
        }

        private void hideInfo(object sender, RoutedEventArgs e)
        {
            screen.Visibility = System.Windows.Visibility.Visible;
            options.Visibility = System.Windows.Visibility.Visible;
            spaceForMore.Visibility = System.Windows.Visibility.Visible;
            informations.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
