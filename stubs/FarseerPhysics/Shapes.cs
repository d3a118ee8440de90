// Replacement for FarseerPhysics' Shape and PolygonShape, written from MachineBuilder's callers in GraphicalMachine's
// RectShapePattern: a polygon of vertices and density, held as Aether.Physics2D's PolygonShape.
using FarseerPhysics.Common;
using Aether = nkast.Aether.Physics2D;

namespace FarseerPhysics.Collision.Shapes
{
    public abstract class Shape
    {
        internal Aether.Collision.Shapes.Shape shape;
    }

    public class PolygonShape : Shape
    {
        public PolygonShape(Vertices vertices, float density)
        {
            shape = new Aether.Collision.Shapes.PolygonShape(AetherConvert.ToAether(vertices), density);
        }
    }
}
