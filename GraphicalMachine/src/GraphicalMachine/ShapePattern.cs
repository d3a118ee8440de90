using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using GeneralTools;
using FarseerPhysics.Factories;

namespace GraphicalMachine
{
    /// <summary>
    /// Engine shape settring
    /// </summary>
    public abstract class ShapePattern
    {
        /// <summary>
        /// Zero density can randomly freeze objects, gravity is not really good for building car (better 10)
        /// </summary>
        public static readonly int startDensity = 10;

        /// <summary>
        /// Attaches fixtures of this shape to body
        /// </summary>
        /// <returns>Attached fixtures</returns>
        public abstract Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY);

        /// <summary>
        /// Returns original size
        /// </summary>
        /// <returns></returns>
        public abstract Point getOriginalSize();

        /// <summary>
        /// Returns result shape from shape information
        /// </summary>
        /// <param name="pattern">Information, from which we want to have shape</param>
        /// <returns>Shape, from shape</returns>
        public static ShapePattern getShape(GraphicIO.Shape pattern)
        {
            if (pattern == null)
            {
                return null;
            }
            try
            {
                if (pattern is GraphicIO.RectShape)
                {
                    return new RectShapePattern((GraphicIO.RectShape)pattern);
                }
                else if (pattern is GraphicIO.ComplexShape)
                {
                    return new ComplexShapePattern((GraphicIO.ComplexShape)pattern);
                }
                else if (pattern is GraphicIO.LineShape)
                {
                    return new LineShapePattern((GraphicIO.LineShape)pattern);
                }
                else if (pattern is GraphicIO.ArcShape)
                {
                    return new ArcShapePattern((GraphicIO.ArcShape)pattern);
                }
                else if (pattern is GraphicIO.BitmapImageShape)
                {
                    return new PictureShapePattern((GraphicIO.BitmapImageShape)pattern);
                }
                else if (pattern is GraphicIO.VectorImageShape)
                {
                    return new PictureShapePattern((GraphicIO.VectorImageShape)pattern);
                }
                return new UnknownShapePattern();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Default shape constuctor: shape without shift
        /// </summary>
        /// <param name="body">body, we want create in to</param>
        /// <param name="scaleTransformX">x scale transformation (1 if not changed)</param>
        /// <param name="scaleTransformY">y scale transformation (1 if not changed)</param>
        /// <returns></returns>
        public Fixture[] attachFixtureToBody(Body body, int scaleTransformX, int scaleTransformY)
        {
            return attachFixtureToBody(body, new Point(0, 0), scaleTransformX, scaleTransformY);
        }

        /// <summary>
        /// Returns final size of visual shape element
        /// </summary>
        /// <returns>Final size of visual shape</returns>
        public virtual Point getFinalSize()
        {
            return getOriginalSize();
        }

        /// <summary>
        /// Returns average shape position
        /// </summary>
        /// <returns>Average shape position</returns>
        public virtual Point getShapeCenter()
        {
            return new Point(0, 0);
        }
    }

    /// <summary>
    /// Rectangle shape
    /// </summary>
    public class RectShapePattern : ShapePattern
    {
        /// <summary>
        /// Rectangle shape, loaded from file
        /// </summary>
        private GraphicIO.RectShape pattern;

        /// <summary>
        /// Rectangle shape constructor
        /// </summary>
        /// <param name="newPattern">Pattern, from sehich we create an attachable Shape</param>
        public RectShapePattern(GraphicIO.RectShape newPattern)
        {
            pattern = newPattern;
        }

        /// <summary>
        /// Attaches rectangle fixture part to body
        /// </summary>
        /// <param name="body">Body, we want to attach it to</param>
        /// <returns>physics Body part of this shape</returns>
        public override Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY)
        {
            Vertices verts = VerticesConvertor.getVector2Vertices(pattern.Vertices, shift);
            countBodyDistance(verts);
            Vector2 worldScale = new Vector2(1f / 10f, 1f / 10f);
            verts.Scale(ref worldScale);
            worldScale = new Vector2(scaleTransformX, scaleTransformY);
            verts.Scale(ref worldScale);
            verts.ForceCounterClockWise();
            Shape shape = new PolygonShape(verts, startDensity);
            Fixture[] fixtures = new Fixture[1];
            fixtures[0] = body.CreateFixture(shape);
            return fixtures;
        }

        /// <summary>
        /// Returns original rectangle size
        /// </summary>
        /// <returns>Original size of rectangle</returns>
        public override Point getOriginalSize()
        {
            Point result = new Point();
            Point first = pattern.Vertices[0];
            Point second = pattern.Vertices[1];
            Point third = pattern.Vertices[2];
            if (first.X == second.X)
            {
                result.X = Math.Abs(first.X - third.X);
            }
            else
            {
                result.X = Math.Abs(first.X - second.X);
            }
            if (first.Y == second.Y)
            {
                result.Y = Math.Abs(first.Y - third.Y);
            }
            else
            {
                result.Y = Math.Abs(first.Y - second.Y);
            }
            return result;
        }

        /// <summary>
        /// Computes maximal distances of vertices from origin
        /// </summary>
        /// <param name="verts">Not scaled vertices</param>
        private void countBodyDistance(Vertices verts)
        {
            float maxDistanceX = 0;
            float maxDistanceY = 0;
            foreach (Vector2 vert in verts)
            {
                if (Math.Abs(vert.X) > maxDistanceX)
                {
                    maxDistanceX = Math.Abs(vert.X);
                }
                if (Math.Abs(vert.Y) > maxDistanceY)
                {
                    maxDistanceY = Math.Abs(vert.Y);
                }
            }
        }
    }

    /// <summary>
    /// Complex shape
    /// </summary>
    public class ComplexShapePattern : ShapePattern
    {
        /// <summary>
        /// Patterns of complex shape
        /// </summary>
        private ShapePattern[] patterns;

        /// <summary>
        /// Positions in editor
        /// </summary>
        private Point[] positions;

        /// <summary>
        /// Default constructor for shape
        /// </summary>
        /// <param name="newPattern">Information about pattern</param>
        public ComplexShapePattern(GraphicIO.ComplexShape newPattern)
        {
            patterns = new ShapePattern[newPattern.Patterns.Length];
            for (int i = 0; i < newPattern.Patterns.Length; i++)
            {
                patterns[i] = ShapePattern.getShape(newPattern.Patterns[i]);
            }
            positions = new Point[newPattern.PositionsInEditor.Length];
            for (int i = 0; i < newPattern.PositionsInEditor.Length; i++)
            {
                positions[i] = new Point(newPattern.PositionsInEditor[i].X, newPattern.PositionsInEditor[i].Y);
            }
            Point minPosition = MinMax.min(positions);
            Point[] shapeEndPositions = new Point[positions.Length];
            Point[] shapeSize = new Point[positions.Length];
            for (int i = 0; i < newPattern.PositionsInEditor.Length; i++)
            {
                shapeSize[i] = patterns[i].getOriginalSize();
                shapeEndPositions[i] = new Point(positions[i].X + shapeSize[i].X, positions[i].Y + shapeSize[i].Y);
            }
            Point maxPosition = MinMax.max(shapeEndPositions);
            shiftPositions(minPosition, maxPosition, shapeSize);
        }

        /// <summary>
        /// Attaches complex of all shapes to body
        /// </summary>
        /// <param name="body">Body we want to attach to</param>
        /// <returns>physics Body part of this shape</returns>
        public override Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY)
        {
            List<Fixture> result = new List<Fixture>();
            for (int i = 0; i < patterns.Length; i++)
            {
                Fixture[] newFixtures = patterns[i].attachFixtureToBody(body, new Point(positions[i].X + shift.X, positions[i].Y + shift.Y), scaleTransformX, scaleTransformY);
                foreach (Fixture fixture in newFixtures)
                {
                    result.Add(fixture);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Return original complexShapeElementsSize
        /// </summary>
        /// <returns>Original size of complexShapeElements</returns>
        public override Point getOriginalSize()
        {
            Point[] shapeSize = new Point[positions.Length];
            Point[] topStartPositions = new Point[positions.Length];
            Point[] endPositions = new Point[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                shapeSize[i] = patterns[i].getOriginalSize();
                topStartPositions[i] = new Point(positions[i].X - shapeSize[i].X / 2, positions[i].Y - shapeSize[i].Y / 2);
                endPositions[i] = new Point(topStartPositions[i].X + shapeSize[i].X, topStartPositions[i].Y + shapeSize[i].Y);
            }
            Point minPosition = MinMax.min(topStartPositions);
            Point maxPosition = MinMax.max(endPositions);
            return new Point(maxPosition.X - minPosition.X, maxPosition.Y - minPosition.Y);
        }

        /// <summary>
        /// Shifts point positions: this is needed to have these point position from center, and can draw it in editor as complex shape
        /// </summary>
        /// <param name="minPosition">Minimal point possition</param>
        /// <param name="maxPosition">Maximal point possition</param>
        /// <param name="shapeSize">Size of shape</param>
        private void shiftPositions(Point minPosition, Point maxPosition, Point[] shapeSize)
        {
            Point center = new Point(((maxPosition.X - minPosition.X) / 2) + minPosition.X, ((maxPosition.Y - minPosition.Y) / 2) + minPosition.Y);
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = new Point(positions[i].X - center.X + shapeSize[i].X / 2, positions[i].Y - center.Y + shapeSize[i].Y / 2);
            }
        }
    }

    /// <summary>
    /// Line shape
    /// </summary>
    public class LineShapePattern : ShapePattern
    {
        /// <summary>
        /// Line shape, loaded from file
        /// </summary>
        private GraphicIO.LineShape pattern;

        /// <summary>
        /// Line shape constructor
        /// </summary>
        /// <param name="newPattern">Pattern, from which we create an attachable Shape</param>
        public LineShapePattern(GraphicIO.LineShape newPattern)
        {
            pattern = newPattern;
        }

        /// <summary>
        /// Attaches line fixture part to body
        /// </summary>
        /// <param name="body">Body, we want to attach it to</param>
        /// <returns>physics Body part of this shape</returns>
        public override Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY)
        {
            Point anchor = new Point(Math.Min(pattern.First.X, pattern.Second.X) + Math.Abs(pattern.First.X - pattern.Second.X) / 2, Math.Min(pattern.First.Y, pattern.Second.Y) + Math.Abs(pattern.First.Y - pattern.Second.Y) / 2);
            Point relFirst = new Point(pattern.First.X - anchor.X, pattern.First.Y - anchor.Y);
            Point relSecond = new Point(pattern.Second.X - anchor.X, pattern.Second.Y - anchor.Y);
            Point perpendicular = new Point(relFirst.Y - relSecond.Y, relSecond.X - relFirst.X);
            double length = Math.Sqrt(perpendicular.X * perpendicular.X + perpendicular.Y * perpendicular.Y);
            // A line without length has no direction and no area: like the editor, which saves none, it adds no fixture.
            if (length == 0)
            {
                return new Fixture[0];
            }
            perpendicular.X = perpendicular.X / length;
            perpendicular.Y = perpendicular.Y / length;
            double pointsDist = 1;
            Vertices verts = new Vertices(new Vector2[]
                    {
                        new Vector2((float)(relFirst.X - perpendicular.X * pointsDist + shift.X) / 10, (float)(relFirst.Y - perpendicular.Y * pointsDist + shift.Y) / 10),
                        new Vector2((float)(relSecond.X - perpendicular.X * pointsDist + shift.X) / 10, (float)(relSecond.Y - perpendicular.Y * pointsDist + shift.Y) / 10),
                        new Vector2((float)(relSecond.X + perpendicular.X * pointsDist + shift.X) / 10, (float)(relSecond.Y + perpendicular.Y * pointsDist + shift.Y) / 10),
                        new Vector2((float)(relFirst.X + perpendicular.X * pointsDist + shift.X) / 10, (float)(relFirst.Y + perpendicular.Y * pointsDist + shift.Y) / 10)
                    });
            Vector2 scale = new Vector2(scaleTransformX, scaleTransformY);
            verts.Scale(ref scale);
            verts.ForceCounterClockWise();
            Fixture[] fixtures = new Fixture[1];
            fixtures[0] = FixtureFactory.AttachPolygon(verts, ShapePattern.startDensity, body);
            return fixtures;
        }

        /// <summary>
        /// Returns original line size
        /// </summary>
        /// <returns>Original size of line</returns>
        public override Point getOriginalSize()
        {
            return new Point(Math.Abs(pattern.First.X - pattern.Second.X), Math.Abs(pattern.First.Y - pattern.Second.Y));
        }
    }
}
