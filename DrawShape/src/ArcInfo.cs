namespace DrawShape
{
    using System.Windows;

    /// <summary>
    /// The box around an arc (Width, Height) and its two end points in the box's local
    /// coordinates: RelativeX is the first end point, RelativeY the second.
    /// </summary>
    public class ArcInfo
    {
        public Point RelativeX { get; private set; }
        public Point RelativeY { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public ArcInfo(Point startInBox, Point endInBox, double width, double height)
        {
            RelativeX = startInBox;
            RelativeY = endInBox;
            Width = width;
            Height = height;
        }
    }
}
