// Stand-in for the engine's 2D raycast result (UnityEngine.RaycastHit2D); false when nothing was hit.
using System;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }
}
