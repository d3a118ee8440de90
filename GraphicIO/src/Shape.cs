/*
 * Defines the geometry that can form an object's body, under an abstract `Shape` root. There are
 * rectangles, composites, image-backed shapes, lines, lines with width, arcs, polygons, ellipses
 * and semicircles. Most types only hold values. `ComplexShape` also computes its smallest left and
 * top coordinates from its editor positions, in the same way `Design` does from its pictures.
 * `LineShape2` clamps its count of points at infinity. Constructors store arrays and points as
 * given. Points are `System.Windows.Point` values, so they are copied on assignment.
 */
using System;
using System.Windows;

namespace GraphicIO
{
    [Serializable()]
    public abstract class Shape
    {
        protected Shape()
        {
        }
    }

    [Serializable()]
    public class RectShape : Shape
    {
        private PointsIn2D vertices;
        public PointsIn2D Vertices
        {
            get { return vertices; }
            set { vertices = value; }
        }

        /// <summary>
        /// Starts with an empty list rather than null, so callers can add corners directly.
        /// </summary>
        public RectShape()
        {
            vertices = new PointsIn2D();
        }

        /// <summary>
        /// Builds a rectangle centered on the origin. With width 4 and height 2, the corners are
        /// (-2,-1), (2,-1), (2,1) and (-2,1). That is top-left, top-right, bottom-right,
        /// bottom-left when Y grows downward.
        /// </summary>
        public RectShape(double width, double height)
        {
            vertices = new PointsIn2D();
            vertices.Add(new Point(-width / 2, -height / 2));
            vertices.Add(new Point(width / 2, -height / 2));
            vertices.Add(new Point(width / 2, height / 2));
            vertices.Add(new Point(-width / 2, height / 2));
        }
    }

    [Serializable()]
    public class ComplexShape : Shape
    {
        /// <summary>
        /// Child shapes of the composite; only `positionsInEditor` is read by the bound methods
        /// below.
        /// </summary>
        private Shape[] patterns;
        public Shape[] Patterns
        {
            get { return patterns; }
            set { patterns = value; }
        }

        private Point[] positionsInEditor;
        public Point[] PositionsInEditor
        {
            get { return positionsInEditor; }
            set { positionsInEditor = value; }
        }

        public ComplexShape()
        {
        }

        /// <summary>
        /// Both arrays are stored by reference, not copied, so later changes by the caller show
        /// through.
        /// </summary>
        public ComplexShape(Shape[] patterns, Point[] positionsInEditor)
        {
            this.patterns = patterns;
            this.positionsInEditor = positionsInEditor;
        }

        /// <summary>
        /// Takes the smallest X over the editor positions; e.g. (5,8) and (-3,2) give -3, and an
        /// empty array gives 0.
        /// </summary>
        public double getMinLeftPosition()
        {
            double minLeftPos = double.PositiveInfinity;
            foreach (Point pozicija in PositionsInEditor)
            {
                if (pozicija.X < minLeftPos)
                    minLeftPos = pozicija.X;
            }

            if (minLeftPos == double.PositiveInfinity)
                minLeftPos = 0;

            return minLeftPos;
        }

        /// <summary>
        /// Same scan on Y; with the positions above the result is 2, and an empty array gives 0.
        /// </summary>
        public double getMinTopPosition()
        {
            double minTopPos = double.PositiveInfinity;
            foreach (Point pozicija in PositionsInEditor)
            {
                if (pozicija.Y < minTopPos)
                    minTopPos = pozicija.Y;
            }

            if (minTopPos == double.PositiveInfinity)
                minTopPos = 0;

            return minTopPos;
        }
    }

    [Serializable()]
    public class VectorImageShape : Shape
    {
        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public VectorImageShape()
        {
        }

        public VectorImageShape(string path)
        {
            this.path = path;
        }
    }

    [Serializable()]
    public class BitmapImageShape : Shape
    {
        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        private double height;
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public BitmapImageShape()
        {
        }

        /// <summary>
        /// Stores the bitmap path and the size unchanged; nothing here reads the file.
        /// </summary>
        public BitmapImageShape(string path, double width, double height)
        {
            this.path = path;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable()]
    public class LineShape : Shape
    {
        protected Point first;
        public Point First
        {
            get { return first; }
            set { first = value; }
        }
        protected Point second;
        public Point Second
        {
            get { return second; }
            set { second = value; }
        }

        public LineShape()
        {
            // Both endpoints start at the origin, so a default line has zero length.
            first = new Point();
            second = new Point();
        }
        public LineShape(Point first, Point second)
        {
            this.first = first;
            this.second = second;
        }
    }

    [Serializable()]
    public class LineShape2 : LineShape
    {
        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        /// <summary>
        /// Allowed values are 0, 1 and 2, enforced by the setter.
        /// </summary>
        private int pointsInInfinity;
        public int PointsInInfinity
        {
            get { return pointsInInfinity; }
            set
            {
                // The value is stored first and then pulled into range: 5 becomes 2, -1 becomes 0,
                // and 1 stays 1.
                pointsInInfinity = value;
                if (pointsInInfinity < 0)
                    pointsInInfinity = 0;
                if (pointsInInfinity > 2)
                    pointsInInfinity = 2;
            }
        }

        public LineShape2()
        {
        }

        /// <summary>
        /// The endpoints go to the base constructor. The count is assigned through the property,
        /// not the field, so the clamp applies here too.
        /// </summary>
        public LineShape2(Point first, Point second, double width, int pointsInInfinity)
            : base(first, second)
        {
            this.width = width;
            this.PointsInInfinity = pointsInInfinity;
        }
    }

    [Serializable()]
    public class ArcShape : Shape
    {
        private Point first;
        public Point First
        {
            get { return first; }
            set { first = value; }
        }
        private Point second;
        public Point Second
        {
            get { return second; }
            set { second = value; }
        }
        private double height;
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public ArcShape()
        {
            first = new Point();
            second = new Point();
            // A default arc has both endpoints at the origin and a height of 1.
            height = 1;
        }
        public ArcShape(Point first, Point second, double height)
        {
            this.first = first;
            this.second = second;
            // The height is stored as given; its sign is not checked.
            this.height = height;
        }
    }

    [Serializable()]
    public class PolygonShape : Shape
    {
        private Point[] vertices;
        public Point[] Vertices
        {
            get { return vertices; }
            set { vertices = value; }
        }

        public PolygonShape()
        {
            // Starts as an empty array rather than null, so a default polygon can be enumerated.
            vertices = new Point[0];
        }

        public PolygonShape(Point[] vertices)
        {
            // The caller's array is kept by reference, not copied.
            this.vertices = vertices;
        }
    }

    [Serializable()]
    public class EllipseShape : Shape
    {
        private Point center;
        public Point Center
        {
            get { return center; }
            set { center = value; }
        }
        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        private double height;
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Only this constructor exists, so an ellipse must be given its center and size when
        /// created.
        /// </summary>
        public EllipseShape(Point center, double width, double height)
        {
            this.center = center;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable()]
    public class SemiCircleShape : Shape
    {
        private Point center;
        public Point Center
        {
            get { return center; }
            set { center = value; }
        }
        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        private double height;
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Holds the same center, width and height fields as `EllipseShape`, stored unchanged.
        /// </summary>
        public SemiCircleShape(Point center, double width, double height)
        {
            this.center = center;
            this.width = width;
            this.height = height;
        }
    }
}
