/*
 * A WPF user control that lays images on a canvas at integer layers and lets the user select one,
 * drag it, or resize it with its aspect ratio kept, while a translucent frame follows the
 * selection. On a move, checkTypeOfWork sets the board cursor from where the pointer sits on the
 * selected image. On a press, boardClickAction reads that cursor to choose deselect, resize or
 * move, and adds mouse handlers that the release removes. A separate fixed point canvas groups
 * parts placed in board coordinates and is kept tight around them. Buttons, keys and a repeat
 * timer move or restack it, and fixedPointShift records its accumulated offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Collections.Generic;
using WPFTools;

namespace Aligning
{
    public partial class AligningBoard : UserControl
    {
        /// <summary>
        /// Offset between the board positions callers pass in and where the fixed point canvas is
        /// drawn. Every move of the fixed point adds to it, and part positions are mapped through
        /// it.
        /// </summary>
        private Point fixedPointShift = new Point();
        /// <summary>
        /// The grab point inside the selected image while a drag is in progress, and null
        /// otherwise.
        /// </summary>
        private Point? startMovingPoint = null;
        /// <summary>
        /// The anchor edge that stays put while resizing. An axis that is not being resized holds
        /// NaN.
        /// </summary>
        private Point? startResizingPoint = null;
        /// <summary>
        /// Repeats lastMove while a direction button is held after its first step.
        /// </summary>
        private DispatcherTimer moveWithFixedPointTimer = new DispatcherTimer();
        /// <summary>
        /// The step the timer repeats. It is zero when no button is held.
        /// </summary>
        private Point lastMove = new Point();
        /// <summary>
        /// The selection frame. It stays on the board and is only shown, hidden and resized.
        /// </summary>
        Rectangle activeImageBackground;
        Image selectedImage;
        /// <summary>
        /// The canvas holding the fixed point parts, or null when there is none.
        /// </summary>
        Canvas fixedPoint;

        public AligningBoard()
        {
            InitializeComponent();

            // The two board handlers work as a pair: MouseMove picks the cursor, and MouseDown
            // acts on it.
            board.MouseDown += boardClickAction;
            board.MouseMove += checkTypeOfWork;

            plusZindex.MouseDown += higherFixedPointZindex;
            minusZindex.MouseDown += lowerFixedPointZindex;
            right.MouseDown += moveFixedPointRight;
            left.MouseDown += moveFixedPointLeft;
            up.MouseDown += moveFixedPointUp;
            down.MouseDown += moveFixedPointDown;

            activeImageBackground = new Rectangle();
            // An alpha of 20 out of 255 gives a faint tint, so the image under the frame stays
            // visible.
            activeImageBackground.Fill = new SolidColorBrush(Color.FromArgb(20, 20, 20, 20));
            activeImageBackground.Stroke = Brushes.Black;
            activeImageBackground.StrokeThickness = 3;
            activeImageBackground.Visibility = Visibility.Hidden;
            board.Children.Add(activeImageBackground);
            // The frame sits at 5, one above the 4 given to a selected image, so it tints that
            // image.
            Panel.SetZIndex(activeImageBackground, 5);

            // Starting at Arrow means the first press on the board is a plain deselect.
            board.Cursor = Cursors.Arrow;

            moveWithFixedPointTimer.Tick += moveFixedPoint;
            // At 50 ms per tick a 5 pixel step moves the fixed point about 100 pixels a second.
            moveWithFixedPointTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
        }

        /// <summary>
        /// This overload lets the image take its source's natural size once loaded. The Tag keeps
        /// the layer so deactivation and removeLayer can find and restore it.
        /// </summary>
        public void addPicture(Image pattern, int zIndex)
        {
            hideHelp(null, null);

            ClickableOnlyVisibleImage image = new ClickableOnlyVisibleImage(pattern);
            image.Name = pattern.Name;
            image.Tag = zIndex;
            image.MouseDown += activation;
            image.Loaded += imageLoaded;
            board.Children.Add(image);
            Canvas.SetLeft(image, 0);
            Canvas.SetTop(image, 0);
            Panel.SetZIndex(image, zIndex);
        }

        /// <summary>
        /// This overload uses an explicit size and position and has no Loaded handler, so the given
        /// size is kept.
        /// </summary>
        public void addPicture(Image pattern, int zIndex, double width, double height, Point position)
        {
            hideHelp(null, null);

            ClickableOnlyVisibleImage image = new ClickableOnlyVisibleImage(pattern);
            image.Name = pattern.Name;
            image.Width = width;
            image.Height = height;
            image.Tag = zIndex;
            image.MouseDown += activation;
            board.Children.Add(image);
            Canvas.SetLeft(image, position.X);
            Canvas.SetTop(image, position.Y);
            Panel.SetZIndex(image, zIndex);
        }

        /// <summary>
        /// Removes every image whose Tag equals the layer, deselecting first if the selection is
        /// among them.
        /// </summary>
        public void removeLayer(int zindex)
        {
            hideHelp(null, null);

            for (int i = 0; i < board.Children.Count; i++)
            {
                Image image = board.Children[i] as Image;
                if (image != null && image.Tag != null && (int)image.Tag == zindex)
                {
                    if (image == selectedImage)
                    {
                        deactivation();
                    }
                    board.Children.Remove(image);
                    // The next child has slid into index i, so stepping back keeps it from being
                    // skipped.
                    i--;
                }
            }
        }

        private void removeSelectedImage()
        {
            if (selectedImage != null)
            {
                board.Children.Remove(selectedImage);
                deactivation();
            }
        }

        /// <summary>
        /// Copies the source's pixel size into Width and Height. The move and resize code reads
        /// these properties, so they must not stay NaN.
        /// </summary>
        private void imageLoaded(object sender, RoutedEventArgs e)
        {
            Image image = (Image)sender;
            image.Width = image.Source.Width;
            image.Height = image.Source.Height;
        }

        /// <summary>
        /// Setting a new shift moves the existing fixed point by the difference from the old one. A
        /// shift of (10,0) set to (15,5) moves it by (5,5).
        /// </summary>
        public Point FixedPointShift
        {
            set
            {
                hideHelp(null, null);

                Point shift = value;
                if (fixedPoint != null)
                {
                    Canvas.SetLeft(fixedPoint, Canvas.GetLeft(fixedPoint) + (shift.X - fixedPointShift.X));
                    Canvas.SetTop(fixedPoint, Canvas.GetTop(fixedPoint) + (shift.Y - fixedPointShift.Y));
                }
                fixedPointShift = shift;
            }
            get
            {
                return fixedPointShift;
            }
        }

        public int FixedPointLayer
        {
            get
            {
                // With no fixed point this reports 3, the layer fixFixedPointByAdd gives a new
                // one.
                if (fixedPoint == null) return 3;
                return Panel.GetZIndex(fixedPoint);
            }
            set
            {
                if (fixedPoint != null)
                {
                    Panel.SetZIndex(fixedPoint, value);
                }
            }
        }

        /// <summary>
        /// Replaces any current fixed point. The shift is stored even when the canvas is null or
        /// empty; in that case no fixed point is left and the direction and layer controls stay
        /// hidden.
        /// </summary>
        public void setFixedPoint(Canvas fixedPoint, Point position, Point shift, int zindex)
        {
            hideHelp(null, null);

            removeFixedPoint();
            fixedPointShift = shift;
            if (fixedPoint == null || fixedPoint.Children.Count == 0)
            {
                return;
            }
            this.fixedPoint = fixedPoint;
            board.Children.Add(fixedPoint);
            // Once loaded, fixedPointLoaded turns measured sizes into explicit ones and tightens
            // the canvas around its parts.
            fixedPoint.Loaded += fixedPointLoaded;
            Canvas.SetLeft(fixedPoint, position.X);
            Canvas.SetTop(fixedPoint, position.Y);
            Panel.SetZIndex(fixedPoint, zindex);

            plusZindex.Visibility = Visibility.Visible;
            minusZindex.Visibility = Visibility.Visible;
            right.Visibility = Visibility.Visible;
            left.Visibility = Visibility.Visible;
            up.Visibility = Visibility.Visible;
            down.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Safe to call with no fixed point: removing null from the children changes nothing, and
        /// the controls are hidden either way.
        /// </summary>
        public void removeFixedPoint()
        {
            hideHelp(null, null);

            board.Children.Remove(fixedPoint);
            fixedPoint = null;
            plusZindex.Visibility = Visibility.Hidden;
            minusZindex.Visibility = Visibility.Hidden;
            right.Visibility = Visibility.Hidden;
            left.Visibility = Visibility.Hidden;
            up.Visibility = Visibility.Hidden;
            down.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Takes the part's board position and size. The first part creates the fixed point canvas,
        /// and later parts are placed inside it relative to the canvas.
        /// </summary>
        public void fixFixedPointByAdd(FrameworkElement newPart, Point position, double width, double height)
        {
            hideHelp(null, null);

            newPart.Width = width;
            newPart.Height = height;
            if (fixedPoint == null)
            {
                Canvas canvas = new Canvas();
                canvas.Width = newPart.Width;
                canvas.Height = newPart.Height;
                canvas.Children.Add(newPart);
                Canvas.SetLeft(newPart, 0);
                Canvas.SetTop(newPart, 0);
                // Placed shifted, as the later parts are below.
                setFixedPoint(canvas, new Point(position.X + fixedPointShift.X, position.Y + fixedPointShift.Y), fixedPointShift, 3);
            }
            else
            {
                Point fixedPosition = new Point(Canvas.GetLeft(fixedPoint), Canvas.GetTop(fixedPoint));
                // Board position to canvas position, with the shift added. For a canvas at
                // (100,50), a shift of (10,0) and a part at (120,60), the part goes to (30,10)
                // inside.
                Point cutoutPosition = new Point(
                    position.X - fixedPosition.X + fixedPointShift.X,
                    position.Y - fixedPosition.Y + fixedPointShift.Y);
                fixedPoint.Children.Add(newPart);
                Canvas.SetLeft(newPart, cutoutPosition.X);
                Canvas.SetTop(newPart, cutoutPosition.Y);
                // Sizes were set explicitly above, so the repair only needs to re-fit the bounds.
                checkAndRepairFixedPoint(true);
            }
        }

        /// <summary>
        /// Parts not in the fixed point are ignored.
        /// </summary>
        public void fixFixedPointByRemove(FrameworkElement oldPart)
        {
            hideHelp(null, null);

            if (fixedPoint == null || !fixedPoint.Children.Contains(oldPart))
            {
                return;
            }
            // Removing the last part removes the whole fixed point, so the canvas never stays
            // empty.
            if (fixedPoint.Children.Count == 1)
            {
                fixedPoint.Children.Remove(oldPart);
                removeFixedPoint();
            }
            else
            {
                fixedPoint.Children.Remove(oldPart);
                checkAndRepairFixedPoint(true);
            }
        }

        /// <summary>
        /// Applies a new board position and size to a part already in the fixed point, mapped into
        /// the canvas as in fixFixedPointByAdd.
        /// </summary>
        public void fixFixedPointByChange(FrameworkElement changedPart, Point position, double width, double height)
        {
            hideHelp(null, null);

            if (fixedPoint == null || !fixedPoint.Children.Contains(changedPart))
            {
                return;
            }
            Point fixedPosition = new Point(Canvas.GetLeft(fixedPoint), Canvas.GetTop(fixedPoint));
            Point cutoutPosition = new Point(
                position.X - fixedPosition.X + fixedPointShift.X,
                position.Y - fixedPosition.Y + fixedPointShift.Y);
            int i = fixedPoint.Children.IndexOf(changedPart);
            ((FrameworkElement)fixedPoint.Children[i]).Width = width;
            ((FrameworkElement)fixedPoint.Children[i]).Height = height;
            Canvas.SetLeft(fixedPoint.Children[i], cutoutPosition.X);
            Canvas.SetTop(fixedPoint.Children[i], cutoutPosition.Y);
            checkAndRepairFixedPoint(true);
        }

        /// <summary>
        /// A canvas passed to setFixedPoint may have parts with no explicit size or position, so
        /// measured sizes are frozen into Width and Height first.
        /// </summary>
        private void fixedPointLoaded(object sender, RoutedEventArgs e)
        {
            fixedPoint.Width = fixedPoint.ActualWidth;
            fixedPoint.Height = fixedPoint.ActualHeight;
            checkAndRepairFixedPoint(false);
        }

        /// <summary>
        /// Keeps the canvas tight around its children without moving them on the board. The canvas
        /// moves by the top-left corner LT, its size becomes LR minus LT, and the children shift
        /// back by LT. For children at (-5,2) sized 10x10 and at (20,0) sized 5x5, LT is (-5,0) and
        /// LR is (25,12). The canvas moves 5 left and becomes 30x12, and the children move 5 right.
        /// </summary>
        private void checkAndRepairFixedPoint(bool isElementsSizeDefined)
        {
            if (fixedPoint == null)
            {
                return;
            }
            if (!isElementsSizeDefined)
            {
                // Unset positions read as NaN and would spoil the min and max searches, so they
                // become 0.
                foreach (FrameworkElement element in fixedPoint.Children)
                {
                    if (Double.IsNaN(Canvas.GetLeft(element)))
                    {
                        Canvas.SetLeft(element, 0);
                    }
                    if (Double.IsNaN(Canvas.GetTop(element)))
                    {
                        Canvas.SetTop(element, 0);
                    }
                    // findLRInFixedPoint reads Width and Height, so each child's measured size is
                    // written into them.
                    element.Width = element.ActualWidth;
                    element.Height = element.ActualHeight;
                }
            }
            Point LT = findLTInFixedPoint();
            Point LR = findLRInFixedPoint();
            Canvas.SetLeft(fixedPoint, Canvas.GetLeft(fixedPoint) + LT.X);
            Canvas.SetTop(fixedPoint, Canvas.GetTop(fixedPoint) + LT.Y);
            // Simplifies to LR.X minus LT.X, the width of the children's bounding box.
            fixedPoint.Width = fixedPoint.Width - LT.X + (LR.X - fixedPoint.Width);
            fixedPoint.Height = fixedPoint.Height - LT.Y + (LR.Y - fixedPoint.Height);
            // When the bounding box already starts at the origin, the children need no shift.
            if (!LT.Equals(new Point()))
            {
                foreach (FrameworkElement element in fixedPoint.Children)
                {
                    Canvas.SetLeft(element, Canvas.GetLeft(element) - LT.X);
                    Canvas.SetTop(element, Canvas.GetTop(element) - LT.Y);
                }
            }
        }

        /// <summary>
        /// Smallest left and top over all children. Callers keep at least one child in the canvas,
        /// so the starting MaxValue is always replaced.
        /// </summary>
        private Point findLTInFixedPoint()
        {
            Point LT = new Point(Double.MaxValue, Double.MaxValue);
            Point corner = new Point();

            foreach (FrameworkElement child in fixedPoint.Children)
            {
                corner.X = Canvas.GetLeft(child);
                corner.Y = Canvas.GetTop(child);
                if (LT.X > corner.X)
                {
                    LT.X = corner.X;
                }
                if (LT.Y > corner.Y)
                {
                    LT.Y = corner.Y;
                }
            }
            return LT;
        }

        /// <summary>
        /// Largest right and bottom edge over all children. Double.MinValue is the most negative
        /// double, so any child's edge replaces it.
        /// </summary>
        private Point findLRInFixedPoint()
        {
            Point LR = new Point(Double.MinValue, Double.MinValue);
			Point corner = new Point();

            foreach (FrameworkElement child in fixedPoint.Children)
            {
                corner.X = Canvas.GetLeft(child) + child.Width;
                corner.Y = Canvas.GetTop(child) + child.Height;
                if (LR.X < corner.X)
                {
                    LR.X = corner.X;
                }
                if (LR.Y < corner.Y)
                {
                    LR.Y = corner.Y;
                }
            }
            return LR;
        }

        /// <summary>
        /// The fixed point canvas's top-left on the board, already including the shift.
        /// </summary>
        public Point? getFixedPointPosition()
        {
            if (fixedPoint != null)
            {
                return new Point(Canvas.GetLeft(fixedPoint), Canvas.GetTop(fixedPoint));
            }
            return null;
        }

        public Image[] getImages()
        {
            List<Image> result = new List<Image>();
            // The loop starts at index 1, so the board's first child is never returned. Only
            // images with an int Tag, which addPicture sets, are collected.
            for (int i = 1; i < board.Children.Count; i++)
            {
                FrameworkElement element = (FrameworkElement)board.Children[i];
                if (element is Image && element.Tag != null && element.Tag is int)
                {
                    result.Add((Image)board.Children[i]);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Acts on the cursor that checkTypeOfWork last set. Arrow deselects. The west and east
        /// bands resize from the left or right edge, the north and south bands from the top or
        /// bottom, and SizeAll starts a drag.
        /// </summary>
        private void boardClickAction(object sender, MouseEventArgs e)
        {
            int TOLERANCE = 1;
            if (board.Cursor == Cursors.Arrow)
            {
                deactivation();
            }
            else if (board.Cursor == Cursors.SizeWE)
            {
                Point clickPosition = Mouse.GetPosition(selectedImage);
                // A press in the 2 pixel left band drags the west edge; any other SizeWE press
                // drags the east edge.
                if (clickPosition.X < TOLERANCE + 1)
                {
                    initStartResizingPointAndResize(false, false, false, true);
                }
                else
                {
                    initStartResizingPointAndResize(false, false, true, false);
                }
            }
            else if (board.Cursor == Cursors.SizeNS)
            {
                Point clickPosition = Mouse.GetPosition(selectedImage);
                // A press in the 2 pixel top band drags the north edge; any other SizeNS press
                // drags the south edge.
                if (clickPosition.Y < TOLERANCE + 1)
                {
                    initStartResizingPointAndResize(true, false, false, false);
                }
                else
                {
                    initStartResizingPointAndResize(false, true, false, false);
                }
            }
            else if (board.Cursor == Cursors.SizeAll)
            {
                // These handlers are added on each press and removed by stopActiveShapeMoving on
                // release, so they are attached only during a drag.
                board.MouseMove += activeShapeMoving;
                board.MouseUp += stopActiveShapeMoving;
                // Captured, so the release ends the drag also outside the board.
                board.CaptureMouse();
                // The press position inside the image is kept, so the same image point stays under
                // the pointer.
                startMovingPoint = Mouse.GetPosition(selectedImage);
            }
        }

        private void checkTypeOfWork(object sender, MouseEventArgs e)
        {
            if (selectedImage == null)
            {
                ((Canvas)sender).Cursor = Cursors.Arrow;
                return;
            }
            // Edge bands are 2 pixels wide (TOLERANCE + 1). Points are tested strictly inside the
            // image, so the outline itself counts as outside. Side bands win over top and bottom
            // bands at corners.
            int TOLERANCE = 1;
            // The position is taken relative to the image, so its own top-left is (0,0) whatever
            // its place on the board.
            Point position = e.GetPosition(selectedImage);
            if (position.X > 0 && position.Y > 0 && position.X < selectedImage.Width && position.Y < selectedImage.Height)
            {
                if (position.X < TOLERANCE + 1 || position.X > selectedImage.Width - TOLERANCE - 1)
                {
                    ((Canvas)sender).Cursor = Cursors.SizeWE;
                }
                else if (position.Y < TOLERANCE + 1 || position.Y > selectedImage.Height - TOLERANCE - 1)
                {
                    ((Canvas)sender).Cursor = Cursors.SizeNS;
                }
                else
                {
                    ((Canvas)sender).Cursor = Cursors.SizeAll;
                }
            }
            else
            {
                ((Canvas)sender).Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The image's left becomes the pointer minus the grab offset, rounded to whole pixels.
        /// Grabbing at (12,8) and moving the pointer to (200,100) puts the image at (188,92).
        /// </summary>
        private void activeShapeMoving(object sender, MouseEventArgs e)
        {
            if (selectedImage == null)
            {
                return;
            }
            Point position = new Point(
                Math.Round(e.GetPosition(board).X),
                Math.Round(e.GetPosition(board).Y));
            Canvas.SetLeft(selectedImage, Math.Round(position.X) - Math.Round(startMovingPoint.Value.X));
            Canvas.SetTop(selectedImage, Math.Round(position.Y) - Math.Round(startMovingPoint.Value.Y));
            activeImageBackgroundActualization();
        }

        /// <summary>
        /// Undoes exactly what the SizeAll press in boardClickAction set up.
        /// </summary>
        private void stopActiveShapeMoving(object sender, MouseEventArgs e)
        {
            startMovingPoint = null;
            board.MouseMove -= activeShapeMoving;
            board.MouseUp -= stopActiveShapeMoving;
            board.ReleaseMouseCapture();
        }

        /// <summary>
        /// The flag names the edge being dragged, and the anchor is the opposite edge, truncated to
        /// a whole pixel. For example, a west drag anchors at left plus width. Callers set one
        /// flag, so the other axis stays NaN and is left alone.
        /// </summary>
        private void initStartResizingPointAndResize(bool north, bool south, bool east, bool west)
        {
            double startX, startY;
            if (north)
            {
                startY = (int)(Canvas.GetTop(selectedImage) + selectedImage.Height);
            }
            else if (south)
            {
                startY = (int)Canvas.GetTop(selectedImage);
            }
            else
            {
                startY = Double.NaN;
            }
            if (east)
            {
                startX = (int)Canvas.GetLeft(selectedImage);
            }
            else if (west)
            {
                startX = (int)(Canvas.GetLeft(selectedImage) + selectedImage.Width);
            }
            else
            {
                startX = Double.NaN;
            }
            startResizingPoint = new Point(startX, startY);
            board.MouseMove += activeShapeResizing;
            board.MouseUp += endActiveShapeResizing;
            board.CaptureMouse();
        }

        /// <summary>
        /// Runs for each mouse move while a resize is in progress. Only the axis whose anchor is a
        /// number changes.
        /// </summary>
        private void activeShapeResizing(object sender, MouseEventArgs e)
        {
            if (selectedImage == null)
            {
                return;
            }
            if (startResizingPoint == null)
            {
                return;
            }
            Point currentPoint = Mouse.GetPosition(board);
            double width, height;
            // Double.Equals, unlike ==, is true for NaN against NaN, so this test finds the unused
            // axis.
            if (!startResizingPoint.Value.X.Equals(Double.NaN))
            {
                width = selectedImage.Width;
                height = selectedImage.Height;
                // The aspect ratio is kept. A 100x50 image dragged to 150 wide becomes 150x75.
                // Math.Min and Abs let the drag cross the anchor and flip sides; the size stays
                // at least 1, so the ratio never divides by zero.
                selectedImage.Width = Math.Max(1, Math.Abs(currentPoint.X - startResizingPoint.Value.X));
                selectedImage.Height = height * (selectedImage.Width / width);
                Canvas.SetLeft(selectedImage, Math.Min(currentPoint.X, startResizingPoint.Value.X));
            }
            if (!startResizingPoint.Value.Y.Equals(Double.NaN))
            {
                width = selectedImage.Width;
                height = selectedImage.Height;
                // The same rule applies vertically: the height is the distance to the anchor, and
                // the width follows the old ratio.
                selectedImage.Height = Math.Max(1, Math.Abs(currentPoint.Y - startResizingPoint.Value.Y));
                selectedImage.Width = width * (selectedImage.Height / height);
                Canvas.SetTop(selectedImage, Math.Min(currentPoint.Y, startResizingPoint.Value.Y));
            }
            activeImageBackgroundActualization();
        }

        /// <summary>
        /// Undoes the handlers and capture set in initStartResizingPointAndResize.
        /// </summary>
        private void endActiveShapeResizing(object sender, MouseButtonEventArgs e)
        {
            startResizingPoint = null;
            board.MouseMove -= activeShapeResizing;
            board.MouseUp -= endActiveShapeResizing;
            board.ReleaseMouseCapture();
        }

        /// <summary>
        /// Fits the frame to the selected image. It needs a selection and is only called with one.
        /// </summary>
        private void activeImageBackgroundActualization()
        {
            activeImageBackground.Visibility = Visibility.Visible;
            activeImageBackground.Width = selectedImage.Width;
            activeImageBackground.Height = selectedImage.Height;
            Canvas.SetLeft(activeImageBackground, Canvas.GetLeft(selectedImage));
            Canvas.SetTop(activeImageBackground, Canvas.GetTop(selectedImage));
        }

        /// <summary>
        /// Selects an image clicked while the cursor is Arrow, which is the case over any image
        /// other than the selected one.
        /// </summary>
        private void activation(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;
            if (image == null)
            {
                return;
            }
            if (board.Cursor != Cursors.Arrow)
            {
                return;
            }
            if (image != selectedImage)
            {
                // Handling the press stops it from reaching the board's MouseDown, which would
                // deselect at once.
                e.Handled = true;
                deactivation();
                selectedImage = image;

                activeImageBackgroundActualization();
                Panel.SetZIndex(selectedImage, 4);

                // Updates the cursor for the new selection at once, so a second press without
                // moving already resizes or moves.
                checkTypeOfWork(board, e);
            }
        }

        /// <summary>
        /// Puts the image back on the layer kept in its Tag and hides the frame.
        /// </summary>
        private void deactivation()
        {
            if (selectedImage != null)
            {
                Panel.SetZIndex(selectedImage, (int)selectedImage.Tag);
                selectedImage = null;
                activeImageBackground.Visibility = Visibility.Hidden;
                // With no selection a click is no resize or move, also before the mouse moves.
                board.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Places the layer and direction controls around the board's middle. The plus control sits
        /// 30 above the vertical centre, minus at it, and the horizontal arrows 35 left and 15
        /// right of the centre.
        /// </summary>
        private void board_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas.SetTop(plusZindex, ((Canvas)sender).ActualHeight/2 - 30);
            Canvas.SetTop(minusZindex, ((Canvas)sender).ActualHeight / 2);
            Canvas.SetLeft(right, ((Canvas)sender).ActualWidth / 2 + 15);
            Canvas.SetLeft(left, ((Canvas)sender).ActualWidth /2 - 35);
            Canvas.SetLeft(up, ((Canvas)sender).ActualWidth / 2 - 10);
            Canvas.SetLeft(down, ((Canvas)sender).ActualWidth / 2 - 10);
        }

        /// <summary>
        /// Keys move the fixed point one 5 pixel step per press without the timer. Plus, minus and
        /// Delete reuse the button actions. Every key is marked handled, including ones that match
        /// no case.
        /// </summary>
        private void keyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.DeadCharProcessed)
            {
                // When a dead key has been processed, the key it affected is used instead.
                key = e.DeadCharProcessedKey;
            }
            e.Handled = true;
            switch (key)
            {
                case Key.Up:
                case Key.W:
                    moveFixedPoint(0, -5);
                    break;
                case Key.Down:
                case Key.S:
                    moveFixedPoint(0, 5);
                    break;
                case Key.Right:
                case Key.D:
                    moveFixedPoint(5, 0);
                    break;
                case Key.Left:
                case Key.A:
                    moveFixedPoint(-5, 0);
                    break;
                case Key.OemPlus:
                    // A bare routed event stands in for the mouse press, since the handler only
                    // sets Handled and moves focus.
                    higherFixedPointZindex(sender, new RoutedEventArgs(Mouse.MouseDownEvent));
                    break;
                case Key.OemMinus:
                    lowerFixedPointZindex(sender, new RoutedEventArgs(Mouse.MouseDownEvent));
                    break;
                case Key.Delete:
                    removeSelectedImage();
                    break;
            }
        }

        /// <summary>
        /// Raises the fixed point's layer. Below 3 it goes up by 2, and from 3 it jumps to 6, so
        /// from -3 it runs -1, 1, 3, 6 and then stays.
        /// </summary>
        private void higherFixedPointZindex(object sender, RoutedEventArgs e)
        {
            if (fixedPoint != null)
            {
                e.Handled = true;
                int layer = Panel.GetZIndex(fixedPoint);
                if (layer < 3)
                {
                    Panel.SetZIndex(fixedPoint, layer + 2);
                }
                else if (layer >= 3)
                {
                    Panel.SetZIndex(fixedPoint, 6);
                }
            }
            moveFocus(sender, e);
        }

        /// <summary>
        /// Lowers the fixed point's layer. From 6 or more it drops to 3, and above -3 it goes down
        /// by 2, so from 6 it runs 3, 1, -1, -3 and then stays.
        /// </summary>
        private void lowerFixedPointZindex(object sender, RoutedEventArgs e)
        {
            if (fixedPoint != null)
            {
                e.Handled = true;
                int layer = Panel.GetZIndex(fixedPoint);
                if (layer >= 6)
                {
                    Panel.SetZIndex(fixedPoint, 3);
                }
                else if (layer > -3)
                {
                    Panel.SetZIndex(fixedPoint, layer - 2);
                }
            }
            moveFocus(sender, e);
}

        /// <summary>
        /// Takes one step at once, then the timer repeats the same step until stopMovingFixedPoint.
        /// The other three direction handlers differ only in the step.
        /// </summary>
        private void moveFixedPointRight(object sender, MouseButtonEventArgs e)
        {
            if (fixedPoint != null)
            {
                e.Handled = true;
                moveFixedPoint(5, 0);
                lastMove = new Point(5, 0);
                moveWithFixedPointTimer.Start();
            }
            moveFocus(sender, e);
        }

        private void moveFixedPointLeft(object sender, MouseButtonEventArgs e)
        {
            if (fixedPoint != null)
            {
                e.Handled = true;
                moveFixedPoint(-5, 0);
                lastMove = new Point(-5, 0);
                moveWithFixedPointTimer.Start();
            }
            moveFocus(sender, e);
        }

        private void moveFixedPointUp(object sender, MouseButtonEventArgs e)
        {
            if (fixedPoint != null)
            {
                e.Handled = true;
                moveFixedPoint(0, -5);
                lastMove = new Point(0, -5);
                moveWithFixedPointTimer.Start();
            }
            moveFocus(sender, e);
        }

        private void moveFixedPointDown(object sender, MouseButtonEventArgs e)
        {
            if (fixedPoint != null)
            {
                e.Handled = true;
                moveFixedPoint(0, 5);
                lastMove = new Point(0, 5);
                moveWithFixedPointTimer.Start();
            }
            moveFocus(sender, e);
        }

        /// <summary>
        /// Timer tick: repeats the step of the held button.
        /// </summary>
        private void moveFixedPoint(object sender, EventArgs e)
        {
            moveFixedPoint(lastMove.X, lastMove.Y);
        }

        /// <summary>
        /// Moves the canvas and adds the same step to the shift, so FixedPointShift keeps tracking
        /// the total offset.
        /// </summary>
        private void moveFixedPoint(double x, double y)
        {
            if (fixedPoint != null)
            {
                Canvas.SetLeft(fixedPoint, Canvas.GetLeft(fixedPoint) + x);
                Canvas.SetTop(fixedPoint, Canvas.GetTop(fixedPoint) + y);
                fixedPointShift.X += x;
                fixedPointShift.Y += y;
            }
        }

        /// <summary>
        /// Clears the step and stops the repeat started by a direction button.
        /// </summary>
        private void stopMovingFixedPoint(object sender, MouseEventArgs e)
        {
            lastMove = new Point();
            moveWithFixedPointTimer.Stop();
        }

        /// <summary>
        /// The help screen and the board are shown in turn, never together.
        /// </summary>
        private void showHelp(object sender, MouseButtonEventArgs e)
        {
            infoScreen.Visibility = Visibility.Visible;
            board.Visibility = Visibility.Hidden;
            moveFocus(sender, e);
        }

        /// <summary>
        /// Public changes call this with nulls first, so the board is visible while it changes.
        /// Neither argument is read.
        /// </summary>
        private void hideHelp(object sender, MouseButtonEventArgs e)
        {
            infoScreen.Visibility = Visibility.Hidden;
            board.Visibility = Visibility.Visible;
            moveFocus(sender, e);
        }

        /// <summary>
        /// Moves keyboard focus to the next element. Its arguments are ignored.
        /// </summary>
        private void moveFocus(object sender, RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
