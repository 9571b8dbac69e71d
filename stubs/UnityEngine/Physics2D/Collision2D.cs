// Stand-in for the engine's 2D collision report (UnityEngine.Collision2D, ContactPoint2D): what
// OnCollisionEnter2D/Exit2D receive, seen from the object that gets the message.
using System;

namespace UnityEngine
{
    public class Collision2D
    {
        /// <summary>The other collider.</summary>
        public Collider2D collider { get; internal set; }
        /// <summary>The receiving object's own collider.</summary>
        public Collider2D otherCollider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Mass times the change of speed along the normal that the bounce gave.</summary>
        public float normalImpulse { get; internal set; }
    }
}
