/*
 * Fallback shape pattern that adds nothing to the physics body. Attaching returns an empty fixture
 * array, and its size is always reported as 2 by 2 units.
 */
using System.Windows;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using GraphicIO;

namespace GraphicalMachine
{
    public class UnknownShapePattern : ShapePattern
    {
        public UnknownShapePattern()
        {
        }

        public override Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY)
        {
            return new Fixture[0];
        }

        public override Point getOriginalSize()
        {
            return new Point(2, 2);
        }

    }
}
