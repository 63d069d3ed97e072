// Stand-in for the engine's 2D physics (Collider2D, Rigidbody2D, Collision2D, Physics2D, Physics).
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class Collision2D
    {
    }

    public static class Physics2D
    {
        internal static void Step(float deltaTime)
        {
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return null;
        }
    }
}

namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyConstraints2D constraints;
    }
}
