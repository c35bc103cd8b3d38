// Stand-in for the engine's colliders: boxes in the object's space (Physics ray casts test them); no simulation.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal virtual Vector3 LocalCenter => Vector3.zero;
        /// <summary>
        /// Any collider but a box is a unit cube at the object here; in Unity each shape has its
        /// own bounds.
        /// </summary>
        internal virtual Vector3 LocalSize => Vector3.one;

        // The world-space box around the collider's local box.
        public Bounds bounds => WorldBox(transform, LocalCenter, LocalSize);

        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            if (t == null) return new Bounds(center, size);
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(t.TransformPoint(center + Vector3.Scale(corner, size)));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }
}
