/*
 * Models fills. `Paint` is the abstract root for a solid ARGB color and for linear and radial
 * gradients. Both gradient kinds share a rotation origin, an angle and an array of `PartialBrush`
 * stops. Each stop pairs a solid color with an offset kept within 0 to 1. `PointsIn2D` is a
 * serializable list of points used by the rectangle shape.
 */
using System;
using System.Windows;

namespace GraphicIO
{
    [Serializable()]
    public abstract class Paint
    {
        protected Paint()
        {
        }
    }

    [Serializable()]
    public abstract class NoSolidColorPaint : Paint
    {
        /// <summary>
        /// These public fields are set only by the subclass constructors; the base constructor
        /// leaves them at default.
        /// </summary>
        public Point rotationOrigin;
        public double angle;
        public PartialBrush[] fill;
        protected NoSolidColorPaint()
        {
        }
    }

    [Serializable()]
    public class SolidColorPaint : Paint
    {
        /// <summary>
        /// Each channel is a byte from 0 to 255, with alpha first to match the constructor's
        /// argument order.
        /// </summary>
        public byte A;
        public byte R;
        public byte G;
        public byte B;
        public SolidColorPaint(byte A, byte R, byte G, byte B)
        {
            this.A = A;
            this.R = R;
            this.G = G;
            this.B = B;
        }
    }

    [Serializable()]
    public class LinearColorPaint : NoSolidColorPaint
    {
        public LinearColorPaint(Point rotationOrigin, double angle, PartialBrush[] fill)
        {
            this.rotationOrigin = rotationOrigin;
            this.angle = angle;
            this.fill = fill;
        }
    }

    [Serializable()]
    public class RadialColorPaint : NoSolidColorPaint
    {
        /// <summary>
        /// Radial fills keep a gradient origin separate from the rotation origin they share with
        /// linear fills.
        /// </summary>
        public Point gradientOrigin;
        public RadialColorPaint(Point gradientOrigin, Point rotationOrigin, double angle, PartialBrush[] fill)
        {
            this.gradientOrigin = gradientOrigin;
            this.rotationOrigin = rotationOrigin;
            this.angle = angle;
            this.fill = fill;
        }
    }

    [Serializable()]
    public class PartialBrush
    {
        /// <summary>
        /// Stop color; it stays null until assigned, because the class has no constructor that sets
        /// it.
        /// </summary>
        public SolidColorPaint color;
        private double value;
        public double Value
        {
            get
            {
                return value;
            }
            // The setter clamps the offset: 1.5 is stored as 1.0, -0.2 as 0, and 0.4 as given.
            set
            {
                if (value > 1.0)
                    this.value = 1.0;
                else if (value < 0)
                    this.value = 0;
                else
                    this.value = value;
            }
        }
    }

    [Serializable()]
    public class PointsIn2D : System.Collections.Generic.List<Point>
    {
        public PointsIn2D()
        {
        }
    }
}
