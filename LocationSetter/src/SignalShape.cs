/*
 * Builds half-transparent WPF shapes from two corner points and puts them on a canvas, each
 * wrapped in a numbered SignalShape. The canvas must come from the two-argument constructor before
 * any set method runs, because each set method adds its new element to that canvas, places it at
 * the top-left corner of the points' bounding box and stores it in shape. Each element gets a
 * zero-angle RotateTransform, so a later change of its Angle turns it about the box centre, or
 * about the middle of the flat edge for the semicircle. Clone copies a shape onto another canvas
 * through a XAML round trip, and getShapeBrush maps a shape type back to the colour its set method
 * uses.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace LocationSetter
{
    public class SignalShape
    {
        /// <summary>
        /// Number shown by ToString and carried over by Clone.
        /// </summary>
        public int order;
        /// <summary>
        /// WPF element built by a set method or by Clone; null until one of them runs.
        /// </summary>
        public Shape shape;
        /// <summary>
        /// Copied to a clone by reference, so both share the same brush object.
        /// </summary>
        public Brush realColor;

        /// <summary>
        /// Canvas that every set method and Clone add the element to; null when the one-argument
        /// constructor is used, so set methods need the other constructor.
        /// </summary>
        private Canvas parent;

        #region constructors

        /// <summary>
        /// Leaves parent null, so this instance cannot build a shape itself.
        /// </summary>
        public SignalShape(int order)
        {
            this.order = order;
        }

        public SignalShape(int order, Canvas parent)
        {
            this.order = order;
            this.parent = parent;
        }

        #endregion
        /// <summary>
        /// Deep clone function which should be applied to this shape.
        /// </summary>
        public SignalShape Clone(Canvas cloneParent)
        {
            // The clone keeps the same order and gets cloneParent as its canvas, so the copy is
            // added there rather than to this shape's canvas.
            SignalShape clone = new SignalShape(this.order, cloneParent);
            clone.realColor = this.realColor;
            // Saving to XAML and loading it back gives a new Shape object that is not linked to
            // the original; this.shape must already be set.
            string shapeXmlRepresentation = System.Windows.Markup.XamlWriter.Save(this.shape);
            clone.shape = (Shape)System.Windows.Markup.XamlReader.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(shapeXmlRepresentation)));
            clone.parent.Children.Add(clone.shape);
            return clone;
        }

        #region adaptTo signal shape
        /// <summary>
        /// Dragging in any direction gives the same box: for start (50,80) and end (10,20), width
        /// is 40, height 60 and the top-left corner is (10,20).
        /// </summary>
        public void setRectangleShape(Point startPoint, Point endPoint)
        {
            Rectangle rect = new Rectangle();
            rect.Width = Math.Abs(endPoint.X - startPoint.X);
            rect.Height = Math.Abs(endPoint.Y - startPoint.Y);
            rect.Fill = Brushes.Crimson;
            rect.Opacity = 0.5;
            parent.Children.Add(rect);
            Canvas.SetLeft(rect, Math.Min(endPoint.X, startPoint.X));
            Canvas.SetTop(rect, Math.Min(endPoint.Y, startPoint.Y));
            // The pivot is the centre of the rectangle, worked out from the width and height set
            // just above.
            RotateTransform rotate = new RotateTransform(0, rect.Width / 2, rect.Height / 2);
            rect.RenderTransform = rotate;
            this.shape = rect;
        }
        public void setEllipseShape(Point startPoint, Point endPoint)
        {
            Ellipse ellipse = new Ellipse();
            ellipse.Width = Math.Abs(endPoint.X - startPoint.X);
            ellipse.Height = Math.Abs(endPoint.Y - startPoint.Y);
            ellipse.Fill = Brushes.Teal;
            ellipse.Opacity = 0.5;
            parent.Children.Add(ellipse);
            Canvas.SetLeft(ellipse, Math.Min(endPoint.X, startPoint.X));
            Canvas.SetTop(ellipse, Math.Min(endPoint.Y, startPoint.Y));
            RotateTransform rotate = new RotateTransform(0, ellipse.Width / 2, ellipse.Height / 2);
            ellipse.RenderTransform = rotate;
            this.shape = ellipse;
        }
        /// <summary>
        /// strokeThicknessTranslation is a Point struct passed by value, so scaling it below does
        /// not change the caller's value.
        /// </summary>
        public void setLineShape(Point startPoint, Point endPoint, int width, Point strokeThicknessTranslation)
        {
            Line lin = new Line();
            lin.StrokeThickness = width;
            // The offset is scaled by the stroke width: an offset of (0.5,0.5) with width 4
            // becomes (2,2).
            strokeThicknessTranslation.X = Math.Round(strokeThicknessTranslation.X * width, 2);
            strokeThicknessTranslation.Y = Math.Round(strokeThicknessTranslation.Y * width, 2);
            // The box grows by the offset on both sides so the thick stroke is not clipped at the
            // ends, and the line runs from the start corner to the opposite corner inside the padding.
            lin.Width = Math.Abs(endPoint.X - startPoint.X) + 2 * strokeThicknessTranslation.X;
            lin.Height = Math.Abs(endPoint.Y - startPoint.Y) + 2 * strokeThicknessTranslation.Y;
            // The start end sits at the padded near edge or the far edge, depending on which way
            // the drag went, and the other end mirrors it. For start (10,10), end (50,30) and
            // offset (2,2): box 44 by 24, X1=2, Y1=2, X2=42, Y2=22, left and top 8, so the ends
            // land on (10,10) and (50,30) on the canvas.
            lin.X1 = startPoint.X <= endPoint.X ? strokeThicknessTranslation.X : lin.Width - strokeThicknessTranslation.X;
            lin.Y1 = startPoint.Y <= endPoint.Y ? strokeThicknessTranslation.Y : lin.Height - strokeThicknessTranslation.Y;
            lin.X2 = lin.Width - lin.X1;
            lin.Y2 = lin.Height - lin.Y1;
            lin.Stroke = Brushes.DodgerBlue;
            lin.Opacity = 0.5;
            parent.Children.Add(lin);
            // Moving back by the offset cancels the padding, so the line ends stay on the dragged
            // points.
            Canvas.SetLeft(lin, Math.Min(endPoint.X, startPoint.X) - strokeThicknessTranslation.X);
            Canvas.SetTop(lin, Math.Min(endPoint.Y, startPoint.Y) - strokeThicknessTranslation.Y);
            RotateTransform rotate = new RotateTransform(0, lin.Width / 2, lin.Height / 2);
            lin.RenderTransform = rotate;
            this.shape = lin;
        }
        public void setSemiCircleShape(Point startPoint, Point endPoint)
        {
            Path path = new Path();
            path.Width = Math.Abs(endPoint.X - startPoint.X);
            path.Height = Math.Abs(endPoint.Y - startPoint.Y);
            path.Fill = Brushes.Orange;
            path.Opacity = 0.5;
            parent.Children.Add(path);
            Canvas.SetLeft(path, Math.Min(endPoint.X, startPoint.X));
            Canvas.SetTop(path, Math.Min(endPoint.Y, startPoint.Y));
            // The pivot is the middle of the bottom edge, which is the centre of the arc's chord.
            RotateTransform rotate = new RotateTransform(0, path.Width / 2, path.Height);
            path.RenderTransform = rotate;
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = new Point(0, path.Height);
            // A clockwise arc with radii (Width/2, Height) from the bottom-left to the
            // bottom-right corner bulges to the top edge, making a half-ellipse with its flat side
            // down; a 100 by 40 drag gives a dome 100 wide and 40 tall.
            pathFigure.Segments.Add(new ArcSegment(new Point(path.Width, path.Height), new Size(path.Width / 2, path.Height), 0, false, SweepDirection.Clockwise, false));
            // The closing segment is not stroked, and the path has only a Fill, so the outline
            // shows no edge along the base.
            pathFigure.Segments.Add(new LineSegment(new Point(0, path.Height), false));
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);
            path.Data = pathGeometry;
            this.shape = path;
        }
        public void setPolygonShape(Point startPoint, Point endPoint, int vertices)
        {
            Polygon polygon = new Polygon();
            // A zero size is replaced by 10 while the vertices are computed; it is reduced to 1
            // further down.
            if (Math.Abs(endPoint.X - startPoint.X) == 0)
            {
                polygon.Width = 10;
            }
            else
            {
                polygon.Width = Math.Abs(endPoint.X - startPoint.X);
            }
            if (Math.Abs(endPoint.Y - startPoint.Y) == 0)
            {
                polygon.Height = 10;
            }
            else
            {
                polygon.Height = Math.Abs(endPoint.Y - startPoint.Y);
            }
            polygon.Fill = Brushes.DarkMagenta;
            polygon.Opacity = 0.5;
            // Starting from the integer extremes makes the first vertex set both the minimum and
            // the maximum.
            Point minValue = new Point(Int32.MaxValue, Int32.MaxValue);
            Point maxValue = new Point(Int32.MinValue, Int32.MinValue);
            polygon.Points = new PointCollection(vertices);
            // Vertices lie on the ellipse inside the box, starting at bottom centre (sin 0, cos 0)
            // and going round in equal steps, each rounded to whole units.
            double angle = 2 * Math.PI / vertices;
            for (int i = 0; i < vertices; ++i)
            {
                polygon.Points.Add(new Point(Math.Round(polygon.Width / 2 + polygon.Width / 2 * Math.Sin(i * angle)),
                                             Math.Round(polygon.Height / 2 + polygon.Height / 2 * Math.Cos(i * angle))));
                // finding min and max X and Y values
                minValue.X = Math.Min(minValue.X, polygon.Points[i].X);
                minValue.Y = Math.Min(minValue.Y, polygon.Points[i].Y);
                maxValue.X = Math.Max(maxValue.X, polygon.Points[i].X);
                maxValue.Y = Math.Max(maxValue.Y, polygon.Points[i].Y);
            }
            // this makes the polygon as wide/tall as it can be according to vertices
            for (int i = 0; i < vertices; ++i)
            {
                // Extreme vertices are pushed to the box edges. For a 100 by 100 triangle the raw
                // points (50,100), (93,25), (7,25) become (50,100), (100,0), (0,0). When the min
                // and max are equal, the else branch means the value only goes to 0.
                if (polygon.Points[i].X == minValue.X)
                {
                    polygon.Points[i] = new Point(0, polygon.Points[i].Y);
                }
                else if (polygon.Points[i].X == maxValue.X)
                {
                    polygon.Points[i] = new Point(polygon.Width, polygon.Points[i].Y);
                }
                if (polygon.Points[i].Y == minValue.Y)
                {
                    polygon.Points[i] = new Point(polygon.Points[i].X, 0);
                }
                else if (polygon.Points[i].Y == maxValue.Y)
                {
                    polygon.Points[i] = new Point(polygon.Points[i].X, polygon.Height);
                }
            }
            // transformations that make the location the same when a polygon with width 1 does not have 0 XCoordinate
            if (Math.Abs(endPoint.X - startPoint.X) == 0)
            {
                // Scaling from 10 to 1 multiplies each X by 0.1, so vertex X values spread between
                // 0 and 1 rather than being rounded on a one-unit box to only 0 or 1.
                polygonVerticesWidthAdaptation(polygon.Width, 1, polygon);
                polygon.Width = 1;
            }
            if (Math.Abs(endPoint.Y - startPoint.Y) == 0)
            {
                polygonVerticesHeightAdaptation(polygon.Height, 1, polygon);
                polygon.Height = 1;
            }

            // The transform is made after any reduction to 1, so its centre matches the final
            // size.
            RotateTransform rotate = new RotateTransform(0, polygon.Width / 2, polygon.Height / 2);
            polygon.RenderTransform = rotate;
            parent.Children.Add(polygon);
            Canvas.SetLeft(polygon, Math.Min(endPoint.X, startPoint.X));
            Canvas.SetTop(polygon, Math.Min(endPoint.Y, startPoint.Y));
            this.shape = polygon;
        }

        #endregion

        #region get patterns
        /// <summary>
        /// Gives the same colour that the matching set method applies: Path is orange as in
        /// setSemiCircleShape, and any other type gets White.
        /// </summary>
        public static SolidColorBrush getShapeBrush(Shape pattern)
        {
            if (pattern is Rectangle)
                return Brushes.Crimson;
            else if (pattern is Ellipse)
                return Brushes.Teal;
            else if (pattern is Line)
                return Brushes.DodgerBlue;
            else if (pattern is Path)
                return Brushes.Orange;
            else if (pattern is Polygon)
                return Brushes.DarkMagenta;
            return Brushes.White;
        }
        #endregion

        #region transformation functions
        /// <summary>
        /// Transforms vertex cordinates from old width to new width
        /// </summary>
        private void polygonVerticesWidthAdaptation(double oldWidth, double newWidth, Polygon polygon)
        {
            // Scales each X by newWidth/oldWidth and leaves Y unchanged; with 10 and 1, an X of 7
            // becomes 0.7.
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                polygon.Points[i] = new Point(polygon.Points[i].X * newWidth / oldWidth, polygon.Points[i].Y);
            }
        }
        /// <summary>
        /// Same as the width version but on Y: each Y is multiplied by newHeight/oldHeight.
        /// </summary>
        private void polygonVerticesHeightAdaptation(double oldHeight, double newHeight, Polygon polygon)
        {
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                polygon.Points[i] = new Point(polygon.Points[i].X, polygon.Points[i].Y * newHeight / oldHeight);
            }
        }
        #endregion

        /// <summary>
        /// Gives text such as "Shape no.3" when order is 3.
        /// </summary>
        public override string ToString()
        {
            return "Shape no." + order;
        }
    }
}
