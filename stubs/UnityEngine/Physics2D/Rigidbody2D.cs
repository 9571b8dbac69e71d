// Stand-in for the engine's 2D rigid body (UnityEngine.Rigidbody2D): velocity, gravity scale, drag,
// forces and torque, stepped by PhysicsWorld2D each physics step.
using System;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        [NonSerialized] public Vector2 velocity;
        /// <summary>Degrees per second about z.</summary>
        [NonSerialized] public float angularVelocity;
        public float mass = 1f;
        public float drag;
        public float gravityScale = 1f;
        /// <summary>Rotational inertia; 0 or less counts as the mass.</summary>
        public float inertia;
        /// <summary>A kinematic body moves by its velocity only: no gravity, forces or bounces.</summary>
        public bool isKinematic;
        /// <summary>Off: the body and its colliders take no part in the simulation.</summary>
        public bool simulated = true;

        // Forces and torque added since the last step, applied over the next one.
        [NonSerialized] internal Vector2 pendingForce;
        [NonSerialized] internal float pendingTorque;

        public Rigidbody2D()
        {
            PhysicsWorld2D.Register(this);
        }

        public void AddForce(Vector2 force)
        {
            pendingForce += force;
        }

        public void AddTorque(float torque)
        {
            pendingTorque += torque;
        }
    }
}
