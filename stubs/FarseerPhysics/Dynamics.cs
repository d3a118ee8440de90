// Replacement for FarseerPhysics.Dynamics (World, Body, BodyType, Fixture, the collision handlers) and
// Contact, written from MachineBuilder's callers in GraphicalMachine (Game, GraphicMachine and the shape patterns).
// Each object wraps its Aether.Physics2D counterpart, which does the simulation; an Aether body or fixture
// keeps its wrapper in Tag, so a fixture's Body is the Body the code made. Handlers get this fixture first.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Aether = nkast.Aether.Physics2D;

namespace FarseerPhysics.Dynamics
{
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public delegate void AfterCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public enum BodyType
    {
        Static = (int)Aether.Dynamics.BodyType.Static,
        Dynamic = (int)Aether.Dynamics.BodyType.Dynamic
    }

    public class World
    {
        internal readonly Aether.Dynamics.World world;

        public World(Vector2 gravity)
        {
            world = new Aether.Dynamics.World(AetherConvert.ToAether(gravity));
        }

        public Vector2 Gravity
        {
            get { return AetherConvert.ToXna(world.Gravity); }
            set { world.Gravity = AetherConvert.ToAether(value); }
        }

        public void Step(float dt)
        {
            world.Step(dt);
        }

        public void Clear()
        {
            world.Clear();
        }

        public void RemoveBody(Body body)
        {
            // A body that is no longer in the world is left as it is.
            if (body.body.World == world)
                world.Remove(body.body);
        }
    }

    public class Body
    {
        internal readonly Aether.Dynamics.Body body;

        internal Body(Aether.Dynamics.Body body)
        {
            this.body = body;
            body.Tag = this;
            FixtureList = new List<Fixture>();
            // A deep clone comes with fixtures of its own.
            foreach (Aether.Dynamics.Fixture fixture in body.FixtureList)
            {
                attach(fixture);
            }
            // A handler's false does not switch off a contact that touches a sensor, which has no physical
            // response: kept on, the contact is reported once and its separation later.
            body.OnCollision += (sender, other, contact) => OnCollision == null || OnCollision((Fixture)sender.Tag, (Fixture)other.Tag, new Contact(contact))
                || sender.IsSensor || other.IsSensor;
            body.OnSeparation += (sender, other, contact) =>
            {
                if (OnSeparation != null)
                {
                    OnSeparation((Fixture)sender.Tag, (Fixture)other.Tag);
                }
            };
        }

        public event OnCollisionEventHandler OnCollision;

        public event OnSeparationEventHandler OnSeparation;

        public List<Fixture> FixtureList { get; private set; }

        public object UserData { get; set; }

        public Vector2 Position
        {
            get { return AetherConvert.ToXna(body.Position); }
            set { body.Position = AetherConvert.ToAether(value); }
        }

        public float Rotation
        {
            get { return body.Rotation; }
            set { body.Rotation = value; }
        }

        public float Mass
        {
            get { return body.Mass; }
            set { body.Mass = value; }
        }

        public BodyType BodyType
        {
            get { return (BodyType)body.BodyType; }
            set { body.BodyType = (Aether.Dynamics.BodyType)value; }
        }

        public bool IsStatic
        {
            get { return body.BodyType == Aether.Dynamics.BodyType.Static; }
        }

        /// <summary>
        /// Sets IsSensor on every fixture of the body.
        /// </summary>
        public bool IsSensor
        {
            set
            {
                foreach (Fixture fixture in FixtureList)
                {
                    fixture.IsSensor = value;
                }
            }
        }

        public bool IgnoreCCD
        {
            set { body.IgnoreCCD = value; }
        }

        public bool SleepingAllowed
        {
            set { body.SleepingAllowed = value; }
        }

        public float LinearDamping
        {
            set { body.LinearDamping = value; }
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            body.ApplyLinearImpulse(AetherConvert.ToAether(impulse));
        }

        public Fixture CreateFixture(Shape shape)
        {
            return attach(body.CreateFixture(shape.shape));
        }

        /// <summary>
        /// A copy of the body and its fixtures in the same world, without handlers or UserData.
        /// </summary>
        public Body DeepClone()
        {
            return new Body(body.DeepClone(body.World));
        }

        internal Fixture attach(Aether.Dynamics.Fixture fixture)
        {
            Fixture attached = new Fixture(fixture);
            FixtureList.Add(attached);
            return attached;
        }
    }

    public class Fixture
    {
        private readonly Aether.Dynamics.Fixture fixture;

        internal Fixture(Aether.Dynamics.Fixture fixture)
        {
            this.fixture = fixture;
            fixture.Tag = this;
            fixture.AfterCollision += (sender, other, contact, impulse) =>
            {
                if (AfterCollision != null)
                {
                    AfterCollision((Fixture)sender.Tag, (Fixture)other.Tag, new Contact(contact));
                }
            };
        }

        public event AfterCollisionEventHandler AfterCollision;

        public Body Body
        {
            get { return (Body)fixture.Body.Tag; }
        }

        public bool IsSensor
        {
            get { return fixture.IsSensor; }
            set { fixture.IsSensor = value; }
        }

        public object UserData { get; set; }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        private readonly Aether.Dynamics.Contacts.Contact contact;

        internal Contact(Aether.Dynamics.Contacts.Contact contact)
        {
            this.contact = contact;
        }

        public Fixture FixtureB
        {
            get { return (Fixture)contact.FixtureB.Tag; }
        }

        /// <summary>
        /// The engine's manifold; its PointCount is the number of contact points.
        /// </summary>
        public Aether.Collision.Manifold Manifold
        {
            get { return contact.Manifold; }
        }

        /// <summary>
        /// The normal from FixtureA to FixtureB and the contact points, in world coordinates.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            Aether.Common.Vector2 worldNormal;
            Aether.Common.FixedArray2<Aether.Common.Vector2> worldPoints;
            contact.GetWorldManifold(out worldNormal, out worldPoints);
            normal = AetherConvert.ToXna(worldNormal);
            points = new FixedArray2<Vector2>(AetherConvert.ToXna(worldPoints[0]), AetherConvert.ToXna(worldPoints[1]));
        }
    }
}
