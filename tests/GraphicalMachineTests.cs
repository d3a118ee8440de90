/*
 * Checks the path from a drawn GraphicIO shape to physics. ShapePattern.getShape picks a pattern
 * class, getOriginalSize gives its extent in pixels, and attachFixtureToBody adds Farseer fixtures
 * to a fresh dynamic body, whose mass then shows the area covered. Further tests cover vertex
 * conversion, GraphicAbstractMachine's additional part and NotifyingObject equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using GeneralTools;
using GraphicalMachine;
using GraphicIO;
using Microsoft.Xna.Framework;
using SignalMachinePattern;
using Xunit;

namespace MachineBuilder.Tests
{
    public class GraphicalMachineTests
    {
        /// <summary>
        /// "dot" and the default both place a 40 by 20 rect at (0, 0) and a line at (60, 0); for
        /// "dot" the line has no length.
        /// </summary>
        static GraphicIO.Shape Make(string kind)
        {
            switch (kind)
            {
                case "rect": return new RectShape(40, 20);
                case "line": return new LineShape(new Point(0, 0), new Point(30, 40));
                case "arc": return new ArcShape(new Point(0, 0), new Point(100, 0), 20);
                case "dot": return new ComplexShape(new[] { Make("rect"), new LineShape(new Point(30, 40), new Point(30, 40)) }, new[] { new Point(0, 0), new Point(60, 0) });
                // This gives size 90 by 40 in the test: the line's 30 px width starts 60 px on,
                // and its 40 px height exceeds the rect's 20.
                default: return new ComplexShape(new[] { Make("rect"), Make("line") }, new[] { new Point(0, 0), new Point(60, 0) });
            }
        }

        static Fixture[] Attach(ShapePattern pattern, int scale, out Body body)
        {
            // Each call makes its own world with gravity (0, 20) and its own body, so the masses
            // measured for the two scales do not mix.
            body = BodyFactory.CreateBody(new World(new Vector2(0, 20)), new Vector2());
            body.BodyType = BodyType.Dynamic;
            // The same scale goes to both axes, so -1 flips the machine horizontally and
            // vertically at once.
            return pattern.attachFixtureToBody(body, scale, scale);
        }

        // Shapes are in pixels, the world in tenths of a pixel, and density is 10 per square unit;
        // the mass stays when the machine is flipped both ways.
        [Theory]
        [InlineData("rect", typeof(RectShapePattern), 40, 20, 1, 80)]            // 4 x 2 units
        [InlineData("line", typeof(LineShapePattern), 30, 40, 1, 10)]            // 50 px long, 2 px thick
        [InlineData("arc", typeof(ArcShapePattern), 100, 19.75, 11, 22.04)]      // 11 pieces, 110 px long, 2 px thick
        [InlineData("complex", typeof(ComplexShapePattern), 90, 40, 2, 90)]      // the rect, then the line 60 px on
        [InlineData("dot", typeof(ComplexShapePattern), 60, 20, 1, 80)]          // the rect, then a line without length: no fixture
        public void MachineShapeBecomesFixtures(string kind, Type patternType, double width, double height, int fixtures, double mass)
        {
            ShapePattern pattern = ShapePattern.getShape(Make(kind));
            Assert.IsType(patternType, pattern);
            // Sizes are compared to two decimal places and the mass to one.
            Assert.Equal(width, pattern.getOriginalSize().X, 2);
            Assert.Equal(height, pattern.getOriginalSize().Y, 2);
            foreach (int scale in new[] { 1, -1 })
            {
                Body body;
                Fixture[] attached = Attach(pattern, scale, out body);
                Assert.Equal(fixtures, attached.Length);
                // The returned fixtures are exactly the body's fixture list, in the same order, so
                // nothing else was attached.
                Assert.Equal(attached, body.FixtureList);
                Assert.Equal(mass, body.Mass, 1);
            }
        }

        // Each way the chord can slope takes its own branch; all four give the same arc.
        [Theory]
        [InlineData(0, 0, 100, 10)]
        [InlineData(0, 10, 100, 0)]
        [InlineData(100, 0, 0, 10)]
        [InlineData(100, 10, 0, 0)]
        public void ArcKeepsItsShapeWhicheverWayItIsDrawn(double x1, double y1, double x2, double y2)
        {
            // The chord spans 100 px across and rises or falls 10 px; each of the four start and
            // end orders must give size 100 by 25.01, ten fixtures and mass 22.1.
            ShapePattern pattern = ShapePattern.getShape(new ArcShape(new Point(x1, y1), new Point(x2, y2), 20));
            Assert.Equal(100, pattern.getOriginalSize().X, 2);
            Assert.Equal(25.01, pattern.getOriginalSize().Y, 2);
            Body body;
            Assert.Equal(10, Attach(pattern, 1, out body).Length);
            Assert.Equal(22.1, body.Mass, 1);
        }

        // A machine whose body gives null or an UnknownShapePattern is marked unfinished.
        [Fact]
        public void MissingBrokenAndUnknownBodies()
        {
            // getShape returns null both for no shape and for a ComplexShape with no parts.
            Assert.Null(ShapePattern.getShape(null));
            Assert.Null(ShapePattern.getShape(new ComplexShape()));
            ShapePattern unknown = ShapePattern.getShape(new PolygonShape(new[] { new Point(), new Point(5, 0), new Point(0, 5) }));
            Assert.IsType<UnknownShapePattern>(unknown);
            // The pattern reports (2, 2) as its size even though the triangle spans 5 by 5, and it
            // attaches no fixtures.
            Assert.Equal(new Point(2, 2), unknown.getOriginalSize());
            Body body;
            Assert.Empty(Attach(unknown, 1, out body));
        }

        [Fact]
        public void VerticesAreShiftedPoints()
        {
            PointsIn2D corners = new RectShape(4, 2).Vertices;
            // RectShape(4, 2) gives corners centred on the origin: (-2, -1), (2, -1), (2, 1), (-2,
            // 1); the second call adds (1, 2) to each corner.
            Assert.Equal(new[] { -2f, -1, 2, -1, 2, 1, -2, 1 }, VerticesConvertor.getVector2Vertices(corners).SelectMany(v => new[] { v.X, v.Y }));
            Assert.Equal(new[] { -1f, 1, 3, 1, 3, 3, -1, 3 }, VerticesConvertor.getVector2Vertices(corners, new Point(1, 2)).SelectMany(v => new[] { v.X, v.Y }));
        }

        [Fact]
        public void GraphicMachineKeepsOneAdditionalPart()
        {
            GraphicAbstractMachine graphic = new GraphicAbstractMachine();
            SignalPatternAM first = new SignalPatternAM(), second = new SignalPatternAM();
            graphic.setAdditionalPart(first);
            graphic.setAdditionalPart(second);
            // The second setAdditionalPart replaces the first, so only one part remains.
            Assert.Same(second, Assert.Single(graphic.AdditionalParts));
        }

        // A machine's lock flag, as GraphicMachine keeps it, is found again in a set or list.
        [Fact]
        public void NotifyingObjectEqualsByContainedValue()
        {
            NotifyingObject<bool> isLocked = new NotifyingObject<bool>(false);
            Assert.Contains(isLocked, new HashSet<NotifyingObject<bool>> { isLocked });
            Assert.True(new List<NotifyingObject<bool>> { isLocked }.Remove(isLocked));
            // Two separate objects holding 20 are equal, so equality goes by the contained value
            // and not by reference.
            Assert.True(new NotifyingObject<int>(20).Equals(new NotifyingObject<int>(20)));
        }
    }
}
