/*
 * Turns a width and height into half the cosine and sine of atan(|width/height|). Example: 3 by 4
 * gives (0.4, 0.3).
 */
using System;
using System.Windows;

namespace GeneralTools
{
    public static class LineMath
    {
        public static Point getStrokeThicknessTranslation(double width, double height)
        {
            double angle = Math.Atan(Math.Abs(width / height));
            double sin = Math.Sin(angle) / 2;
            double cos = Math.Cos(angle) / 2;

            // 0/0 gives NaN above, so two zeros return the origin instead.
            if (width == 0 && height == 0)
            {
                return new Point(0, 0);
            }

            return new Point(cos, sin);
        }
    }
}
