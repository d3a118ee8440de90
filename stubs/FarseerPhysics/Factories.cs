// Replacement for FarseerPhysics' BodyFactory and FixtureFactory, written from MachineBuilder's callers in
// GraphicalMachine (GraphicMachine and the shape patterns). Bodies and fixtures are made by Aether.Physics2D.
using System.Collections.Generic;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        /// <summary>
        /// A new static body at position, without fixtures.
        /// </summary>
        public static Body CreateBody(World world, Vector2 position)
        {
            return new Body(world.world.CreateBody(AetherConvert.ToAether(position), 0, nkast.Aether.Physics2D.Dynamics.BodyType.Static));
        }
    }

    public static class FixtureFactory
    {
        public static Fixture AttachPolygon(Vertices vertices, float density, Body body)
        {
            return body.attach(body.body.CreatePolygon(AetherConvert.ToAether(vertices), density));
        }

        /// <summary>
        /// A width x height rectangle centred at offset from the body's origin.
        /// </summary>
        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            return body.attach(body.body.CreateRectangle(width, height, density, AetherConvert.ToAether(offset)));
        }

        /// <summary>
        /// One polygon fixture per convex part; each gets userData as its UserData.
        /// </summary>
        public static List<Fixture> AttachCompoundPolygon(List<Vertices> list, float density, Body body, object userData)
        {
            List<Fixture> fixtures = new List<Fixture>();
            foreach (Vertices vertices in list)
            {
                Fixture fixture = AttachPolygon(vertices, density, body);
                fixture.UserData = userData;
                fixtures.Add(fixture);
            }
            return fixtures;
        }
    }
}
