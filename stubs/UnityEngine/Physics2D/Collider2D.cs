// Stand-in for the engine's 2D colliders (UnityEngine.Collider2D, CircleCollider2D, BoxCollider2D):
// the shapes that PhysicsWorld2D tests for contacts, raycasts and overlap queries.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        [NonSerialized] internal int physicsId;

        protected Collider2D()
        {
            PhysicsWorld2D.Register(this);
        }

        /// <summary>The body on this object or its nearest parent that carries this collider.</summary>
        internal Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        /// <summary>World-space box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                Shape2D shape = WorldShape();
                return new Bounds(shape.center, shape.Extents() * 2f);
            }
        }

        internal abstract Shape2D WorldShape();

        internal static Vector2 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D WorldShape()
        {
            Vector2 s = AbsScale(transform);
            return Shape2D.Circle(transform.position, radius * Mathf.Max(s.x, s.y));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape2D WorldShape()
        {
            Vector2 s = AbsScale(transform);
            Quaternion q = transform.rotation;
            return Shape2D.Box(transform.position, new Vector2(size.x * s.x, size.y * s.y) * 0.5f, 2f * Mathf.Atan2(q.z, q.w));
        }
    }
}
