// Stand-in for the engine's 2D physics (Collider2D, Rigidbody2D, Collision2D, Physics2D, Physics),
// handed on to the NuGet package Aether.Physics2D: a body per live collider, dynamic when its object
// has a Rigidbody2D, else static; the world steps with the frames.
using System.Collections.Generic;
using nkast.Aether.Physics2D;
using nkast.Aether.Physics2D.Dynamics;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public class Collider2D : Behaviour
    {
        internal Body body;
        internal Vector3 placed;
        bool frozenX;

        internal virtual void AddShape()
        {
        }

        internal override void EngineEnable()
        {
            if (body != null)
            {
                return;
            }
            Rigidbody2D rigidbody = GetComponent<Rigidbody2D>();
            placed = transform.position;
            body = Physics2D.world.CreateBody(new AVector2(placed.x, placed.y), 0, rigidbody != null ? BodyType.Dynamic : BodyType.Static);
            body.Tag = this;
            frozenX = rigidbody != null && (rigidbody.constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
            body.FixedRotation = rigidbody != null && (rigidbody.constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            AddShape();
            Physics2D.colliders.Add(this);
        }

        internal override void EngineDisable()
        {
            if (body != null)
            {
                Physics2D.world.Remove(body);
                Physics2D.colliders.Remove(this);
                body = null;
            }
        }

        /// <summary>Before the step: a transform that scripts moved since the last step carries its body along;
        /// FreezePositionX takes away any sideways speed.</summary>
        internal void Teleport()
        {
            Vector3 now = transform.position;
            if (now != placed)
            {
                body.SetTransform(new AVector2(now.x, now.y), 0);
                placed = now;
            }
            if (frozenX)
            {
                body.LinearVelocity = new AVector2(0, body.LinearVelocity.Y);
            }
        }

        /// <summary>After the step: a moving body's place goes back to its transform.</summary>
        internal void Follow()
        {
            if (body.BodyType == BodyType.Dynamic)
            {
                transform.position = new Vector3(body.Position.X, body.Position.Y, placed.z);
                placed = transform.position;
            }
        }
    }

    public sealed class Collision2D
    {
    }

    public static class Physics2D
    {
        internal static readonly World world = new World(new AVector2(Physics.gravity.x, Physics.gravity.y));
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Collider2D> touched = new List<Collider2D>();

        static Physics2D()
        {
            world.ContactManager.BeginContact = contact =>
            {
                touched.Add((Collider2D)contact.FixtureA.Body.Tag);
                touched.Add((Collider2D)contact.FixtureB.Body.Tag);
                return true;
            };
        }

        internal static void Step(float deltaTime)
        {
            colliders.ForEach(c => c.Teleport());
            world.Step(deltaTime);
            colliders.ForEach(c => c.Follow());
            List<Collider2D> begun = new List<Collider2D>(touched);
            touched.Clear();
            foreach (Collider2D collider in begun)
            {
                Host.SendMessage(collider.gameObject, "OnCollisionEnter2D", new Collision2D());
            }
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return (Collider2D)world.TestPoint(new AVector2(point.x, point.y))?.Body.Tag;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        /// <summary>Aether wraps a polygon in a skin (PolygonRadius) and rests contacts LinearSlop deep in it:
        /// taking that off the size lets boxes rest face to face.</summary>
        internal override void AddShape()
        {
            float skin = 2 * Settings.PolygonRadius - Settings.LinearSlop;
            body.CreateRectangle(size.x - skin, size.y - skin, 1, AVector2.Zero);
        }
    }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezeRotation = 4
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyConstraints2D constraints;
    }
}
