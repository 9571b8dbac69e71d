// Stand-in for the engine's 2D physics settings and queries (UnityEngine.Physics2D, PhysicsScene2D,
// SimulationMode2D, Scene.GetPhysicsScene2D): gravity, the simulation mode, the layer collision
// matrix, raycasts and overlap queries, and stepping a scene's physics by hand.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SimulationMode2D
    {
        FixedUpdate = 0,
        Script = 2
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        /// <summary>FixedUpdate: the default scene steps after each fixed update; Script: only by Simulate.</summary>
        public static SimulationMode2D simulationMode = SimulationMode2D.FixedUpdate;

        // The layer collision matrix is a project setting (the host sets it), so a reset keeps it.
        private static readonly int[] _ignoredLayers = new int[32];

        static Physics2D()
        {
            EngineLoop.ResetAll += ResetSettings;
        }

        public static PhysicsScene2D defaultPhysicsScene
        {
            get { return new PhysicsScene2D(null, true); }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignoredLayers[layer1] |= 1 << layer2;
                _ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                _ignoredLayers[layer1] &= ~(1 << layer2);
                _ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (_ignoredLayers[layer1] & (1 << layer2)) != 0;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return OverlapCircleAll(point, radius, DefaultRaycastLayers);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return PhysicsWorld2D.OverlapCircle(null, point, radius, layerMask).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return PhysicsWorld2D.Raycast(null, origin, direction, distance, layerMask);
        }

        private static void ResetSettings()
        {
            gravity = new Vector2(0f, -9.81f);
            simulationMode = SimulationMode2D.FixedUpdate;
        }
    }

    /// <summary>
    /// The physics world of a scene: the default world (every scene without local 2D physics), or
    /// the own world of a scene created with LocalPhysicsMode.Physics2D. default(PhysicsScene2D) is
    /// not valid.
    /// </summary>
    public struct PhysicsScene2D : IEquatable<PhysicsScene2D>
    {
        internal readonly SceneManager.SceneData local;
        internal readonly bool isDefault;

        internal PhysicsScene2D(SceneManager.SceneData local, bool isDefault)
        {
            this.local = local;
            this.isDefault = isDefault;
        }

        public bool IsValid()
        {
            return isDefault || (local != null && local.loaded);
        }

        /// <summary>
        /// Steps this world's bodies and contacts by one step. The default world only steps this
        /// way when Physics2D.simulationMode is Script.
        /// </summary>
        public bool Simulate(float step)
        {
            if (!IsValid()) return false;
            if (isDefault && Physics2D.simulationMode != SimulationMode2D.Script) return false;
            PhysicsWorld2D.Step(local, step);
            return true;
        }

        public int OverlapCircle(Vector2 point, float radius, Collider2D[] results, int layerMask = Physics2D.DefaultRaycastLayers)
        {
            if (!IsValid()) return 0;
            List<Collider2D> found = PhysicsWorld2D.OverlapCircle(local, point, radius, layerMask);
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = found[i];
            return count;
        }

        public bool Equals(PhysicsScene2D other)
        {
            return ReferenceEquals(local, other.local) && isDefault == other.isDefault;
        }

        public override bool Equals(object obj)
        {
            return obj is PhysicsScene2D other && Equals(other);
        }

        public override int GetHashCode()
        {
            return local != null ? local.handle : (isDefault ? 1 : 0);
        }
    }

    public static class PhysicsSceneExtensions2D
    {
        public static PhysicsScene2D GetPhysicsScene2D(this Scene scene)
        {
            if (!scene.IsValid()) return default(PhysicsScene2D);
            if (scene.localPhysicsMode == LocalPhysicsMode.Physics2D) return new PhysicsScene2D(scene.data, false);
            return Physics2D.defaultPhysicsScene;
        }
    }
}
