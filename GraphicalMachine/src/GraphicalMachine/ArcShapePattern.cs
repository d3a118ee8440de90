/*
 * Builds a thin physics outline of a circular arc given by two endpoints and a bulge height. The
 * constructor derives the circle's radius and center, samples a circle polygon, keeps the run of
 * samples lying between the endpoints, and recenters the result on its bounding box.
 * attachFixtureToBody then turns each segment of that polyline into a narrow quad fixture. The
 * stored arc stays in pattern units; only the fixture step divides by 10 and applies the caller's
 * scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using GraphicIO;

namespace GraphicalMachine
{
    public class ArcShapePattern : ShapePattern
    {
        /// <summary>
        /// Ordered polyline that runs from the first endpoint through the kept circle samples to
        /// the second endpoint, shifted so its bounding box is centered on the origin.
        /// </summary>
        private Vertices arc;

        /// <summary>
        /// Expects a nonzero Height and two distinct endpoints, because both are used as divisors
        /// in the radius and center formulas.
        /// </summary>
        public ArcShapePattern(ArcShape pattern)
        {
            // Full chord length between the two endpoints.
            double L = Math.Sqrt( (pattern.First.X - pattern.Second.X) * (pattern.First.X - pattern.Second.X) + (pattern.First.Y - pattern.Second.Y) * (pattern.First.Y - pattern.Second.Y) );
            // Radius from the chord and the sagitta: r = h/2 + L²/(8h). For L = 8 and Height = 2
            // this gives 1 + 64/16 = 5, and the chord then lies 3 units from the center.
            float r = (float)(pattern.Height / 2 + L*L / (8 * pattern.Height));

            // Gives about one vertex per 6 units of half-circumference, and never fewer than 3.
            // For example, r = 5 gives round(2.6) = 3, and r = 30 gives round(15.7) = 16.
            int circleResolution = Math.Max((int)Math.Round( (Math.PI * r) / 6 ), 3);
            Point center = getCenterOfArc(pattern, r);
            // The circle polygon is centered on the origin, so the endpoints are moved into the
            // same center-relative frame below before they are compared with its vertices.
            arc = PolygonTools.CreateCircle(r, circleResolution);

            Point first = new Point(pattern.First.X - center.X, pattern.First.Y - center.Y);
            Point second = new Point(pattern.Second.X - center.X, pattern.Second.Y - center.Y);

            // The order matters. Trimming needs the center-relative endpoints, and centralize must
            // run on the trimmed polyline so that its bounding box covers only the arc.
            arc = repairVertices(arc, first, second);
            arc = centralize(arc);
        }

        /// <summary>
        /// Creates one polygon fixture per consecutive point pair, so an arc of n points yields n -
        /// 1 fixtures, and fewer than two points yield an empty array. Each fixture is a quad that
        /// extends width on both sides of its segment along the unit normal. It is offset by shift,
        /// divided by 10 into world units, and then scaled, so a scale of -1 mirrors the strip.
        /// </summary>
        public override Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY)
        {
            List<Fixture> fixtures = new List<Fixture>(arc.Count);
            for (int i = 1; i < arc.Count; i++)
            {
                // The segment direction rotated by a quarter turn. Consecutive points must differ,
                // because this vector's length is used as a divisor.
                Point normal = new Point(arc[i].Y - arc[i - 1].Y, arc[i - 1].X - arc[i].X);
                double length = Math.Sqrt(normal.X * normal.X + normal.Y * normal.Y);
                normal.X = normal.X / length;
                normal.Y = normal.Y / length;

                // Half-thickness in pattern units: the quad is 2 units thick, which becomes 0.2
                // after the division by 10.
                double width = 1;

                FarseerPhysics.Common.Vertices boxsVertices = new FarseerPhysics.Common.Vertices(new Microsoft.Xna.Framework.Vector2[] { 
	                                     new Microsoft.Xna.Framework.Vector2( (float)(arc[i].X - normal.X * width + shift.X) / 10 , (float)(arc[i].Y - normal.Y * width + shift.Y) / 10 ),
	                                     new Microsoft.Xna.Framework.Vector2( (float)(arc[i-1].X - normal.X * width + shift.X) / 10 , (float)(arc[i-1].Y - normal.Y * width + shift.Y) / 10 ),
	                                     new Microsoft.Xna.Framework.Vector2( (float)(arc[i-1].X + normal.X * width + shift.X) / 10 , (float)(arc[i-1].Y + normal.Y * width + shift.Y) / 10 ),
	                                     new Microsoft.Xna.Framework.Vector2( (float)(arc[i].X + normal.X * width + shift.X) / 10 , (float)(arc[i].Y + normal.Y * width + shift.Y) / 10 )
                });

                FarseerPhysics.Common.Vertices newVerts = new FarseerPhysics.Common.Vertices(boxsVertices);
                Microsoft.Xna.Framework.Vector2 scale = new Microsoft.Xna.Framework.Vector2(scaleTransformX, scaleTransformY);
                newVerts.Scale(ref scale);
                // A negative scale factor mirrors the quad and reverses its winding, so the order
                // is forced back to counter-clockwise, as Farseer polygons require.
                newVerts.ForceCounterClockWise();

                fixtures.Add( FixtureFactory.AttachPolygon(newVerts, (float)startDensity, body) );
            }

            return fixtures.ToArray();
        }

        /// <summary>
        /// Bounding-box width and height of the arc in pattern units, without the reduction by 10
        /// used for fixtures. An empty arc gives (0, 0).
        /// </summary>
        public override Point getOriginalSize()
        {
            if (arc.Count == 0) return new Point();
            Point min = new Point();
            min.X = arc[0].X;
            min.Y = arc[0].Y;
            Point max = new Point();
            max.X = arc[0].X;
            max.Y = arc[0].Y;
            foreach (var point in arc)
            {
                if (point.X < min.X) min.X = point.X;
                if (point.Y < min.Y) min.Y = point.Y;
                if (point.X > max.X) max.X = point.X;
                if (point.Y > max.Y) max.Y = point.Y;
            }
            return new Point(max.X - min.X, max.Y - min.Y);
        }

        /// <summary>
        /// Translates the points so their bounding-box center lands on the origin, and returns a
        /// new list. For example, a box from (2, 4) to (10, 8) is shifted by (-6, -6). An empty
        /// list is returned as given.
        /// </summary>
        private Vertices centralize(Vertices arcPoints)
        {
            if (arcPoints.Count == 0) return arcPoints;

            Microsoft.Xna.Framework.Vector2 min = arcPoints[0];
            Microsoft.Xna.Framework.Vector2 max = arcPoints[0];
            foreach (var point in arcPoints)
            {
                if (point.X < min.X) min.X = point.X;
                if (point.X > max.X) max.X = point.X;
                if (point.Y < min.Y) min.Y = point.Y;
                if (point.Y > max.Y) max.Y = point.Y;
            }

            float halfWidth = (max.X - min.X) / 2;
            float halfHeight = (max.Y - min.Y) / 2;

            Microsoft.Xna.Framework.Vector2 shift = new Microsoft.Xna.Framework.Vector2(-min.X - halfWidth, -min.Y - halfHeight);
            Vertices newArcPoints = new Vertices();
            foreach (var point in arcPoints)
            {
                newArcPoints.Add(new Microsoft.Xna.Framework.Vector2(point.X + shift.X, point.Y + shift.Y));
            }
            return newArcPoints;
        }

        /// <summary>
        /// Rebuilds the arc from the circle samples. The result starts with the first endpoint and
        /// ends with the second. In between it holds the samples that fall inside a region bounded
        /// by the endpoint coordinates; which region is used depends on the side of the first
        /// endpoint the second one lies on.
        /// </summary>
        private Vertices repairVertices(Vertices circlePoints, Point fisrtPoint, Point secondPoint)
        {
            Vertices tempPoints = new Vertices();
            Vertices specialPoints = new Vertices();

            tempPoints.Add(new Microsoft.Xna.Framework.Vector2((float)fisrtPoint.X, (float)fisrtPoint.Y));

            // Becomes true at the first rejected sample and stays true. Accepted samples before
            // that point go to specialPoints and later ones go to tempPoints, so a run that wraps
            // past the circle's starting index comes out in one contiguous order once
            // specialPoints are appended.
            bool deleted = false;

            if (fisrtPoint.X < secondPoint.X)
            {
                if (fisrtPoint.Y < secondPoint.Y)
                {
                    for (int i = 0; i < circlePoints.Count - 1; i++)
                    {
                        if (circlePoints[i].X > fisrtPoint.X && circlePoints[i].Y < secondPoint.Y)
                        {
                            if (deleted)
                            {
                                tempPoints.Add(circlePoints[i]);
                            }
                            else
                            {
                                specialPoints.Add(circlePoints[i]);
                            }
                        }
                        else
                            deleted = true;
                    }
                }
                else
                {
                    for (int i = 0; i < circlePoints.Count - 1; i++)
                    {
                        if (circlePoints[i].X < secondPoint.X && circlePoints[i].Y < fisrtPoint.Y)
                        {
                            if (deleted)
                            {
                                tempPoints.Add(circlePoints[i]);
                            }
                            else
                            {
                                specialPoints.Add(circlePoints[i]);
                            }
                        }
                        else
                            deleted = true;
                    }
                }
            }
            else
            {
                if (fisrtPoint.Y < secondPoint.Y)
                {
                    for (int i = 0; i < circlePoints.Count - 1; i++)
                    {
                        if (circlePoints[i].X > secondPoint.X && circlePoints[i].Y > fisrtPoint.Y)
                        {
                            if (deleted)
                            {
                                tempPoints.Add(circlePoints[i]);
                            }
                            else
                            {
                                specialPoints.Add(circlePoints[i]);
                            }
                        }
                        else
                            deleted = true;
                    }
                }
                else
                {
                    for (int i = 0; i < circlePoints.Count - 1; i++)
                    {
                        if (circlePoints[i].X < fisrtPoint.X && circlePoints[i].Y > secondPoint.Y)
                        {
                            if (deleted)
                            {
                                tempPoints.Add(circlePoints[i]);
                            }
                            else
                            {
                                specialPoints.Add(circlePoints[i]);
                            }
                        }
                        else
                            deleted = true;
                    }
                }
            }

            foreach (var point in specialPoints)
            {
                tempPoints.Add(point);
            }

            tempPoints.Add(new Microsoft.Xna.Framework.Vector2((float)secondPoint.X, (float)secondPoint.Y));

            return tempPoints;
        }

        /// <summary>
        /// Finds the circle center from the chord midpoint. The center lies at distance radius -
        /// Height from the chord, along the chord's perpendicular, and the signs of the X and Y
        /// offsets depend on the direction from First to Second.
        /// </summary>
        private Point getCenterOfArc(ArcShape pattern, double radius)
        {
            Point result = new Point();
            // Half the chord length here, unlike L in the constructor, which is the full length.
            double L = Math.Sqrt((pattern.First.X - pattern.Second.X) * (pattern.First.X - pattern.Second.X) + (pattern.First.Y - pattern.Second.Y) * (pattern.First.Y - pattern.Second.Y)) / 2;
            // Midpoint of the chord.
            Point average = new Point(Math.Min(pattern.First.X, pattern.Second.X) + Math.Abs((pattern.First.X - pattern.Second.X) / 2), Math.Min(pattern.First.Y, pattern.Second.Y) + Math.Abs((pattern.First.Y - pattern.Second.Y) / 2));
            double a = Math.Abs(pattern.First.Y - average.Y);
            // Angle of the chord against the X axis, in the range 0 to π/2. Its complement gamma
            // makes the Y offset scale with the cosine of alpha.
            double alpha = Math.Asin(a / L);
            double gamma = Math.PI / 2 - alpha;

            double differenceY = (radius - pattern.Height) * Math.Sin(gamma);
            double differenceX = (radius - pattern.Height) * Math.Sin(alpha);
            // Example: First (0, 0), Second (8, 0), Height 2 gives radius 5, half-chord 4 and
            // alpha 0, so differenceX = 0 and differenceY = 3. First.Y is not less than Second.Y,
            // so the center is (4, 3).
            if (pattern.First.X < pattern.Second.X)
            {
                if (pattern.First.Y < pattern.Second.Y)
                {
                    result.X = average.X - differenceX;
                    result.Y = average.Y + differenceY;
                }
                else
                {
                    result.X = average.X + differenceX;
                    result.Y = average.Y + differenceY;
                }
            }
            else
            {
                if (pattern.First.Y < pattern.Second.Y)
                {
                    result.X = average.X - differenceX;
                    result.Y = average.Y - differenceY;
                }
                else
                {
                    result.X = average.X + differenceX;
                    result.Y = average.Y - differenceY;
                }
            }
            return result;
        }
    }
}
