// Stand-in for the engine's 2D physics material (UnityEngine.PhysicsMaterial2D): the bounciness
// that PhysicsWorld2D uses when a body bounces off a collider.
using System;

namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        /// <summary>0 keeps none of the speed into the surface, 1 bounces it all back.</summary>
        public float bounciness;
    }
}
