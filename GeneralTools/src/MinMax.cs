/*
 * Picks the largest or smallest of three doubles, optionally ignoring any flagged invalid, and
 * reduces Point arrays to a component-wise maximum or minimum. The array overloads fold the
 * two-point overloads over the array from the first element, so the result can take X from one
 * point and Y from another. Empty arrays and all-flagged triples return zero rather than throwing.
 */
using System;
using System.Windows;

namespace GeneralTools
{
    public static class MinMax
    {
        public static double max(double one, double two, double three)
        {
            return Math.Max(one, Math.Max(two, three));
        }

        /// <summary>
        /// Each flag drops its value from the comparison; one remaining value is returned as is,
        /// two or three go through Math.Max. Example: (5, 9, 2) with twoIsInvalid returns
        /// Math.Max(5, 2) = 5.
        /// </summary>
        public static double max(double one, double two, double three, bool oneIsInvalid, bool twoIsInvalid, bool threeIsInvalid)
        {
            if (oneIsInvalid && twoIsInvalid && threeIsInvalid)
            {
                // A result of 0 here cannot be told apart from a real 0 among the values.
                return 0;
            }

            else if (oneIsInvalid && twoIsInvalid)
            {
                return three;
            }

            else if (oneIsInvalid && threeIsInvalid)
            {
                return two;
            }

            else if (twoIsInvalid && threeIsInvalid)
            {
                return one;
            }

            else if (oneIsInvalid)
            {
                return Math.Max(two, three);
            }

            else if (twoIsInvalid)
            {
                return Math.Max(one, three);
            }

            else if (threeIsInvalid)
            {
                return Math.Max(two, one);
            }

            return Math.Max(one, Math.Max(two, three));
        }

        public static double min(double one, double two, double three)
        {
            return Math.Min(one, Math.Min(two, three));
        }

        /// <summary>
        /// Mirror of the flagged max: flagged values are left out and all flagged returns 0.
        /// Example: (5, 9, 2) with threeIsInvalid returns Math.Min(9, 5) = 5.
        /// </summary>
        public static double min(double one, double two, double three, bool oneIsInvalid, bool twoIsInvalid, bool threeIsInvalid)
        {
            if (oneIsInvalid && twoIsInvalid && threeIsInvalid)
            {
                return 0;
            }

            else if (oneIsInvalid && twoIsInvalid)
            {
                return three;
            }

            else if (oneIsInvalid && threeIsInvalid)
            {
                return two;
            }

            else if (twoIsInvalid && threeIsInvalid)
            {
                return one;
            }

            else if (oneIsInvalid)
            {
                return Math.Min(two, three);
            }

            else if (twoIsInvalid)
            {
                return Math.Min(one, three);
            }

            else if (threeIsInvalid)
            {
                return Math.Min(two, one);
            }

            return Math.Min(one, Math.Min(two, three));
        }

        /// <summary>
        /// Example: {(1,5), (4,2)} gives (4,5), a point that is not in the array. A null array
        /// throws when Length is read.
        /// </summary>
        public static Point max(Point[] values)
        {
            if (values.Length == 0)
            {
                return new Point(0, 0);
            }
            else if (values.Length == 1)
            {
                return values[0];
            }

            Point testMax = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                testMax = max(testMax, values[i]);
            }
            return testMax;
        }

        /// <summary>
        /// X and Y are compared independently, giving the upper corner of the box spanning both
        /// points.
        /// </summary>
        public static Point max(Point value1, Point value2)
        {
            return new Point(Math.Max(value1.X, value2.X), Math.Max(value1.Y, value2.Y));
        }

        /// <summary>
        /// As with max, an empty array yields (0,0) and a single element is returned unchanged.
        /// </summary>
        public static Point min(Point[] values)
        {
            if (values.Length == 0)
            {
                return new Point(0, 0);
            }
            else if (values.Length == 1)
            {
                return values[0];
            }

            Point testMin = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                testMin = min(testMin, values[i]);
            }
            return testMin;
        }

        public static Point min(Point value1, Point value2)
        {
            return new Point(Math.Min(value1.X, value2.X), Math.Min(value1.Y, value2.Y));
        }
    }
}
