/*
 * Models a ray as the line a·x + b·y + c = 0 through two points, plus a start point and the signs
 * of its direction, with coefficients and start rounded to three decimals. Every point-finding
 * method steps separately along X and along Y, solves the line equation for the other coordinate,
 * and keeps the nearer or farther candidate. Setting the angle rotates a point on the ray about
 * the start and rebuilds the line through reset, so the start stays put.
 */
using System;
using System.Windows;

namespace GeneralTools
{
    public class Ray
    {
        /// <summary>
        /// a = -dy and b = dx, so (b, -a) is the direction; c makes the start satisfy the equation.
        /// Example: (0,0) to (10,5) gives a = -5, b = 10, c = 0.
        /// </summary>
        private double a;
        private double b;
        private double c;

        /// <summary>
        /// A zero direction component leaves the flag false, so it counts as a positive step.
        /// </summary>
        private bool left;
        private bool up;

        private Point endPoint;

        public Ray(Point endPoint, Point secondPoint)
        {
            a = Math.Round(-(secondPoint.Y - endPoint.Y), 3);
            b = Math.Round(secondPoint.X - endPoint.X, 3);
            c = Math.Round(-(a * endPoint.X + b * endPoint.Y), 3);

            left = secondPoint.X < endPoint.X;
            up = secondPoint.Y < endPoint.Y;

            this.endPoint = new Point(Math.Round(endPoint.X, 3), Math.Round(endPoint.Y, 3));
        }

        /// <summary>
        /// Starts the ray at the foot of the perpendicular from center; if the two points coincide,
        /// firstPoint is used unrounded.
        /// </summary>
        public Ray(Point firstPoint, Point secondPoint, Point center)
        {
            a = Math.Round(-(secondPoint.Y - firstPoint.Y), 3);
            b = Math.Round(secondPoint.X - firstPoint.X, 3);
            c = Math.Round(-(a * firstPoint.X + b * firstPoint.Y), 3);

            left = secondPoint.X < firstPoint.X;
            up = secondPoint.Y < firstPoint.Y;

            endPoint = getPointOnLineClosestToSelectedPoint(center, firstPoint);
        }

        /// <summary>
        /// Keeps the nearer of a 20-unit step along X and one along Y, so the larger coordinate
        /// change is 20. Example: start (0,0), second (10,5) gives (20,10) over (40,20).
        /// </summary>
        public Point getClosePoint()
        {
            Point vector = new Point(1, 1);
            if (left)
            {
                vector.X = -1;
            }
            if (up)
            {
                vector.Y = -1;
            }

            Point testPointX = new Point();
            // A vertical line cannot be solved for Y, so the step goes along Y; a == 0 below does
            // the same for horizontal lines. With a == b == 0, (x, y+20) wins the tie.
            if (b == 0)
            {
                testPointX.X = endPoint.X;
                testPointX.Y = endPoint.Y + vector.Y * 20;
            }
            else
            {
                testPointX.X = endPoint.X + vector.X * 20;
                testPointX.Y = -(a * testPointX.X + c) / b;
            }

            Point testPointY = new Point();

            if (a == 0)
            {
                testPointY.X = endPoint.X + vector.X * 20;
                testPointY.Y = endPoint.Y;
            }
            else
            {
                testPointY.Y = endPoint.Y + vector.Y * 20;
                testPointY.X = -(b * testPointY.Y + c) / a;
            }

            return getMinVector(testPointX, testPointY);
        }

        /// <summary>
        /// Same steps with flipped signs, giving the point 20 units behind the start.
        /// </summary>
        public Point getClosePointReverse()
        {
            Point vector = new Point(-1, -1);
            if (left)
            {
                vector.X = 1;
            }
            if (up)
            {
                vector.Y = 1;
            }

            Point testPointX = new Point();
            if (b == 0)
            {
                testPointX.X = endPoint.X;
                testPointX.Y = endPoint.Y + vector.Y * 20;
            }
            else
            {
                testPointX.X = endPoint.X + vector.X * 20;
                testPointX.Y = -(a * testPointX.X + c) / b;
            }

            Point testPointY = new Point();

            if (a == 0)
            {
                testPointY.X = endPoint.X + vector.X * 20;
                testPointY.Y = endPoint.Y;
            }
            else
            {
                testPointY.Y = endPoint.Y + vector.Y * 20;
                testPointY.X = -(b * testPointY.Y + c) / a;
            }

            return getMinVector(testPointX, testPointY);
        }

        /// <summary>
        /// Keeps the farther candidate; both lie on the ray, so for a slanted line it is at least
        /// xInfinity away in X and yInfinity in Y. Example: start (0,0), second (10,5), limits 100
        /// give (200,100).
        /// </summary>
        public Point getInfinitePoint(double xInfinity, double yInfinity)
        {
            Point vector = new Point(1, 1);
            if (left)
            {
                vector.X = -1;
            }
            if (up)
            {
                vector.Y = -1;
            }

            Point testPointX = new Point();
            if (b == 0)
            {
                testPointX.X = endPoint.X;
                testPointX.Y = endPoint.Y + vector.Y * yInfinity;
            }
            else
            {
                testPointX.X = endPoint.X + vector.X * xInfinity;
                testPointX.Y = -(a * testPointX.X + c) / b;
            }

            Point testPointY = new Point();

            if (a == 0)
            {
                testPointY.X = endPoint.X + vector.X * xInfinity;
                testPointY.Y = endPoint.Y;
            }
            else
            {
                testPointY.Y = endPoint.Y + vector.Y * yInfinity;
                testPointY.X = -(b * testPointY.Y + c) / a;
            }

            return getMaxVector(testPointX, testPointY);
        }

        public Point getInfinitePointReverse(double xInfinity, double yInfinity)
        {
            Point vector = new Point(-1, -1);
            if (left)
            {
                vector.X = 1;
            }
            if (up)
            {
                vector.Y = 1;
            }

            Point testPointX = new Point();
            if (b == 0)
            {
                testPointX.X = endPoint.X;
                testPointX.Y = endPoint.Y + vector.Y * yInfinity;
            }
            else
            {
                testPointX.X = endPoint.X + vector.X * xInfinity;
                testPointX.Y = -(a * testPointX.X + c) / b;
            }

            Point testPointY = new Point();

            if (a == 0)
            {
                testPointY.X = endPoint.X + vector.X * xInfinity;
                testPointY.Y = endPoint.Y;
            }
            else
            {
                testPointY.Y = endPoint.Y + vector.Y * yInfinity;
                testPointY.X = -(b * testPointY.Y + c) / a;
            }

            return getMaxVector(testPointX, testPointY);
        }

        /// <summary>
        /// Rotates the near point about the start by (current - target) degrees. Example: current
        /// 45 with near point (20,-20) from (0,0) and target 90 rotates by -45° to (0,-28.28),
        /// which reads back as 90.
        /// </summary>
        public void setAngleWithXAxis(double angle)
        {
            double currentAngle = getAngleWithXAxis();

            double angleToRotate = (currentAngle - angle) * Math.PI / 180;

            Point newPoint = getRotatedPoint(getClosePoint(), endPoint, angleToRotate);

            reset(endPoint, new Point(Math.Round(newPoint.X, 3), Math.Round(newPoint.Y, 3)));
        }

        /// <summary>
        /// acos spans only 0 to 180, so directions with positive Y map to 360 minus that. Example:
        /// direction (0,20) gives 270.
        /// </summary>
        public double getAngleWithXAxis()
        {
            Point closePoint = getClosePoint();
            Point direction = new Point(closePoint.X - endPoint.X, closePoint.Y - endPoint.Y);
            Point xAxis = new Point(1, 0);

            // A zero direction would make the cosine 0/0.
            if (direction.X == 0 && direction.Y == 0)
            {
                return 0;
            }

            double cos = (direction.X * xAxis.X + direction.Y * xAxis.Y) / (absValueOfVector(direction) * absValueOfVector(xAxis));

            double angle = Math.Acos(cos) * 180 / Math.PI;

            if (direction.Y > 0)
            {
                angle = 360 - angle;
            }

            return Math.Round(angle, 2);
        }

        /// <summary>
        /// The cross product of the direction with the point's offset from the start: 0 on the
        /// line, opposite signs on opposite sides. Example: for (0,0)→(10,5), (0,10) gives 100 and
        /// (10,0) gives -50.
        /// </summary>
        public double getHalfPlane(Point value)
        {
            return Math.Round(a * value.X + b * value.Y + c, 3);
        }

        private Point getRotatedPoint(Point toRotate, Point origin, double angle)
        {
            Point point = new Point(toRotate.X - origin.X, toRotate.Y - origin.Y);
            Point rotatedPoint = new Point(point.X * Math.Cos(angle) - point.Y * Math.Sin(angle), point.X * Math.Sin(angle) + point.Y * Math.Cos(angle));
            rotatedPoint.X += origin.X;
            rotatedPoint.Y += origin.Y;
            return rotatedPoint;
        }

        /// <summary>
        /// Solves the line together with its perpendicular b·x - a·y + f = 0 through selectedPoint;
        /// a == 0 is split off to avoid dividing by a.
        /// </summary>
        private Point getPointOnLineClosestToSelectedPoint(Point selectedPoint, Point onFail)
        {
            Point values = new Point();
            double f = Math.Round(a * selectedPoint.Y - b * selectedPoint.X, 3);
            if (a == 0)
            {
                if (b == 0)
                {
                    return onFail;
                }

                values.X = -f / b;
                values.Y = -c / b;
            }
            else
            {
                values.X = -(b * f + c * a) / (a * a + b * b);
                values.Y = (b * values.X + f) / a;
            }
            return new Point(Math.Round(values.X, 3), Math.Round(values.Y, 3));
        }

        /// <summary>
        /// Ties go to the first candidate.
        /// </summary>
        private Point getMinVector(Point firstVector, Point secondVector)
        {
            if (distanceFromEndPoint(firstVector) <= distanceFromEndPoint(secondVector))
            {
                return firstVector;
            }
            else
            {
                return secondVector;
            }
        }

        private Point getMaxVector(Point firstVector, Point secondVector)
        {
            if (distanceFromEndPoint(firstVector) >= distanceFromEndPoint(secondVector))
            {
                return firstVector;
            }
            else
            {
                return secondVector;
            }
        }

        private double distanceFromEndPoint(Point vector)
        {
            double dx = vector.X - endPoint.X;
            double dy = vector.Y - endPoint.Y;

            return Math.Sqrt(dx * dx + dy * dy);
        }

        private double absValueOfVector(Point vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        /// <summary>
        /// Repeats the two-point constructor so the rebuilt ray keeps the same rounding.
        /// </summary>
        private void reset(Point endPoint, Point secondPoint)
        {
            a = Math.Round(-(secondPoint.Y - endPoint.Y), 3);
            b = Math.Round(secondPoint.X - endPoint.X, 3);
            c = Math.Round(-(a * endPoint.X + b * endPoint.Y), 3);

            left = secondPoint.X < endPoint.X;
            up = secondPoint.Y < endPoint.Y;

            this.endPoint = new Point(Math.Round(endPoint.X, 3), Math.Round(endPoint.Y, 3));
        }
    }
}
