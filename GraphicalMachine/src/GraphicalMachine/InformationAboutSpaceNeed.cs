/*
 * A mutable value for one element's drawn area: its Canvas position x and y, the offset minX and
 * minY of the visible part inside the element, and that part's width and height. setAll overwrites
 * all six fields and clear zeros them.
 */
namespace GraphicalMachine
{
    public struct InformationAboutSpaceNeed
    {
        public double width;
        public double height;
        public double x;
        public double y;
        public double minX;
        public double minY;

        public void setAll(double width, double height, double x, double y, double minX, double minY)
        {
            this.width = width;
            this.height = height;
            this.x = x;
            this.y = y;
            this.minX = minX;
            this.minY = minY;
        }
        public void clear()
        {
            width = 0;
            height = 0;
            x = 0;
            y = 0;
            minX = 0;
            minY = 0;
        }
    }
}
