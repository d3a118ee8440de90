/*
 * Copies a list of 2D points into a Farseer Vertices list, optionally offsetting each point.
 */
using System;
using System.Linq;
using System.Windows;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using GraphicIO;

namespace GraphicalMachine
{
    public static class VerticesConvertor
    {
        public static Vertices getVector2Vertices(PointsIn2D pattern)
        {
            return getVector2Vertices(pattern, new Point());
        }

        /// <summary>
        /// Each point becomes a single-precision vector at the same index, with shift added. The
        /// one-argument overload passes a zero shift, so points are copied unchanged apart from the
        /// float conversion.
        /// </summary>
        public static Vertices getVector2Vertices(PointsIn2D pattern, Point shift)
        {
            Vertices newVertices = new Vertices(pattern.Count);
            for (int i = 0; i < pattern.Count; i++)
            {
                newVertices.Add(new Microsoft.Xna.Framework.Vector2((float)(pattern[i].X + shift.X), (float)(pattern[i].Y + shift.Y)));
            }
            return newVertices;
        }

    }
}
