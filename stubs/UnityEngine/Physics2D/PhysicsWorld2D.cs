// Stand-in for the engine's 2D physics simulation: each step moves the bodies of one world by
// velocity and gravity, tests circle and box colliders for contact, bounces dynamic bodies off
// what they hit (the speed into the surface reversed and scaled by the bounciness), and sends
// OnCollisionEnter2D/Exit2D or OnTriggerEnter2D/Exit2D when a contact starts or ends.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class PhysicsWorld2D
    {
        /// <summary>Shapes closer than this count as touching, so a resting body keeps its contact.</summary>
        private const float ContactMargin = 0.01f;
        private const int MaxSubsteps = 16;

        private static readonly List<Collider2D> _colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static readonly Dictionary<long, Contact> _contacts = new Dictionary<long, Contact>();
        private static int _nextId = 1;

        private sealed class Contact
        {
            public Collider2D first;   // the collider with the lower id
            public Collider2D second;
            public bool trigger;
            public SceneManager.SceneData world;
            public Vector2 normal;     // from second toward first
            public Vector2 point;
            public float impulse;
        }

        private struct Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public Shape2D shape;
        }

        static PhysicsWorld2D()
        {
            EngineLoop.FixedStep += OnFixedStep;
            EngineLoop.ResetAll += Reset;
        }

        internal static void Register(Collider2D collider)
        {
            collider.physicsId = _nextId++;
            _colliders.Add(collider);
        }

        internal static void Register(Rigidbody2D body)
        {
            _bodies.Add(body);
        }

        private static void Reset()
        {
            _colliders.Clear();
            _bodies.Clear();
            _contacts.Clear();
        }

        private static void OnFixedStep(float dt)
        {
            if (Physics2D.simulationMode == SimulationMode2D.FixedUpdate) Step(null, dt);
        }

        /// <summary>The world an object belongs to: its scene when that has local 2D physics, else the default (null).</summary>
        private static SceneManager.SceneData WorldOf(GameObject go)
        {
            SceneManager.SceneData s = go.sceneData;
            return s != null && s.physicsMode == LocalPhysicsMode.Physics2D ? s : null;
        }

        private static bool InWorld(Component c, SceneManager.SceneData world)
        {
            return !c.destroyed && c.gameObject != null && c.gameObject.InScene && c.gameObject.activeInHierarchy
                && WorldOf(c.gameObject) == world;
        }

        /// <summary>The colliders taking part in the world now, each with its body.</summary>
        private static List<Entry> LiveColliders(SceneManager.SceneData world)
        {
            _colliders.RemoveAll(c => c.destroyed);
            var list = new List<Entry>();
            foreach (Collider2D c in _colliders.ToArray())
            {
                if (!c.enabled || !InWorld(c, world)) continue;
                Rigidbody2D rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                list.Add(new Entry { collider = c, body = rb });
            }
            return list;
        }

        // ---- Stepping ----

        internal static void Step(SceneManager.SceneData world, float dt)
        {
            _bodies.RemoveAll(b => b.destroyed);
            var moving = new List<Rigidbody2D>();
            foreach (Rigidbody2D rb in _bodies.ToArray())
            {
                if (!rb.simulated || !InWorld(rb, world)) continue;
                if (!rb.isKinematic)
                {
                    rb.velocity += (Physics2D.gravity * rb.gravityScale + rb.pendingForce / rb.mass) * dt;
                    rb.velocity *= 1f / (1f + dt * rb.drag);
                    // Unity works out a body's rotational inertia from the shapes of its
                    // colliders. Here an inertia of 0 or less simply becomes the mass, so how fast
                    // torque turns a body does not depend on its collider size.
                    float inertia = rb.inertia > 0f ? rb.inertia : rb.mass;
                    rb.angularVelocity += rb.pendingTorque / inertia * dt * Mathf.Rad2Deg;
                }
                rb.pendingForce = Vector2.zero;
                rb.pendingTorque = 0f;
                moving.Add(rb);
            }

            Entry[] entries = LiveColliders(world).ToArray();
            for (int i = 0; i < entries.Length; i++) entries[i].shape = entries[i].collider.WorldShape();
            var touched = new Dictionary<long, Contact>();
            // Unity's discrete collision detection does not split a step like this. This stub cuts
            // the step into as many as 16 substeps, so fast bodies are less likely to pass through
            // small colliders.
            int substeps = Substeps(entries, dt);
            float h = dt / substeps;
            for (int s = 0; s < substeps; s++)
            {
                foreach (Rigidbody2D rb in moving)
                {
                    if (rb.destroyed) continue;
                    Transform t = rb.transform;
                    Vector3 p = t.position;
                    if (rb.velocity != Vector2.zero) t.position = new Vector3(p.x + rb.velocity.x * h, p.y + rb.velocity.y * h, p.z);
                    if (rb.angularVelocity != 0f)
                    {
                        Vector3 e = t.eulerAngles;
                        t.eulerAngles = new Vector3(e.x, e.y, e.z + rb.angularVelocity * h);
                    }
                }
                // Colliders without a body do not move during the step; the others are placed anew.
                for (int i = 0; i < entries.Length; i++)
                    if (entries[i].body != null && !entries[i].collider.destroyed) entries[i].shape = entries[i].collider.WorldShape();
                DetectAndResolve(entries, world, touched);
            }
            SendContactMessages(world, touched);
        }

        /// <summary>Enough substeps that no dynamic body moves further than its smallest collider's radius (or half side) per substep.</summary>
        private static int Substeps(Entry[] entries, float dt)
        {
            int n = 1;
            foreach (Entry e in entries)
            {
                if (e.body == null || e.body.isKinematic) continue;
                Shape2D shape = e.shape;
                float size = shape.isCircle ? shape.radius : Mathf.Min(shape.half.x, shape.half.y);
                if (size <= 0f) continue;
                float travel = e.body.velocity.magnitude * dt;
                n = Math.Max(n, Mathf.CeilToInt(travel / size));
            }
            return Math.Min(n, MaxSubsteps);
        }

        private static void DetectAndResolve(Entry[] items, SceneManager.SceneData world, Dictionary<long, Contact> touched)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Rigidbody2D bi = items[i].body;
                if (bi == null) continue;
                for (int j = 0; j < items.Length; j++)
                {
                    if (j == i) continue;
                    Rigidbody2D bj = items[j].body;
                    if (bj != null && j < i) continue; // pairs of two bodies are tested once
                    if (ReferenceEquals(bi, bj)) continue;
                    Collider2D ci = items[i].collider;
                    Collider2D cj = items[j].collider;
                    if (ci.destroyed || cj.destroyed || !ci.enabled || !cj.enabled) continue;
                    if (Physics2D.GetIgnoreLayerCollision(ci.gameObject.layer, cj.gameObject.layer)) continue;
                    bool trigger = ci.isTrigger || cj.isTrigger;
                    bool dynI = !bi.isKinematic;
                    bool dynJ = bj != null && !bj.isKinematic;
                    if (!trigger && !dynI && !dynJ) continue;

                    float pen = Shape2D.Penetration(items[i].shape, items[j].shape, out Vector2 normal, out Vector2 point);
                    if (pen <= -ContactMargin) continue;

                    float impulse = 0f;
                    if (!trigger)
                    {
                        // Contacts here change only the speed along the normal and never spin a
                        // body. Unity also applies the material's friction (0.4 by default) and
                        // the turning effect of contacts away from the centre of mass.
                        impulse = Resolve(ci, bi, dynI, cj, bj, dynJ, normal, pen);
                        items[i].shape = ci.WorldShape();
                        items[j].shape = cj.WorldShape();
                    }

                    bool iFirst = ci.physicsId < cj.physicsId;
                    long key = Key(ci, cj);
                    if (!touched.ContainsKey(key))
                    {
                        touched[key] = new Contact
                        {
                            first = iFirst ? ci : cj,
                            second = iFirst ? cj : ci,
                            trigger = trigger,
                            world = world,
                            normal = iFirst ? normal : -normal,
                            point = point,
                            impulse = impulse
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Bounces the dynamic body (or bodies) of a touching pair when they move into each other and
        /// pushes them apart; returns the impulse. The normal points from j toward i.
        /// </summary>
        private static float Resolve(Collider2D ci, Rigidbody2D bi, bool dynI, Collider2D cj, Rigidbody2D bj, bool dynJ, Vector2 normal, float pen)
        {
            float wi, wj;
            if (dynI && dynJ)
            {
                wi = bj.mass / (bi.mass + bj.mass);
                wj = bi.mass / (bi.mass + bj.mass);
            }
            else
            {
                wi = dynI ? 1f : 0f;
                wj = dynJ ? 1f : 0f;
            }

            float impulse = 0f;
            Vector2 vj = bj != null ? bj.velocity : Vector2.zero;
            float vn = Vector2.Dot(bi.velocity - vj, normal);
            if (vn < 0f)
            {
                // Unity treats contacts slower than Physics2D.velocityThreshold as inelastic, with
                // no bounce. Here any speed into the surface bounces by the full bounciness.
                float bounce = Mathf.Max(Bounciness(ci), Bounciness(cj));
                float change = -(1f + bounce) * vn;
                if (wi > 0f) bi.velocity += normal * (change * wi);
                if (wj > 0f) bj.velocity -= normal * (change * wj);
                impulse = change * (dynI ? bi.mass * wi : bj.mass * wj);
            }
            // The whole overlap is pushed out at once. Unity's solver removes only part of it each
            // step (Physics2D.baumgarteScale) and leaves a small contact offset.
            if (pen > 0f)
            {
                if (wi > 0f) Push(bi, normal * (pen * wi));
                if (wj > 0f) Push(bj, -normal * (pen * wj));
            }
            return impulse;
        }

        private static float Bounciness(Collider2D c)
        {
            return c.sharedMaterial != null ? c.sharedMaterial.bounciness : 0f;
        }

        private static void Push(Rigidbody2D rb, Vector2 by)
        {
            Transform t = rb.transform;
            Vector3 p = t.position;
            t.position = new Vector3(p.x + by.x, p.y + by.y, p.z);
        }

        private static long Key(Collider2D a, Collider2D b)
        {
            int lo = Math.Min(a.physicsId, b.physicsId);
            int hi = Math.Max(a.physicsId, b.physicsId);
            return ((long)lo << 32) | (uint)hi;
        }

        // ---- Messages ----

        private static void SendContactMessages(SceneManager.SceneData world, Dictionary<long, Contact> touched)
        {
            // Only Enter and Exit messages are sent. Unity also sends OnCollisionStay2D and
            // OnTriggerStay2D on every step that a contact lasts.
            var ended = new List<Contact>();
            foreach (KeyValuePair<long, Contact> pair in new List<KeyValuePair<long, Contact>>(_contacts))
            {
                if (pair.Value.world != world || touched.ContainsKey(pair.Key)) continue;
                _contacts.Remove(pair.Key);
                ended.Add(pair.Value);
            }
            var started = new List<Contact>();
            foreach (KeyValuePair<long, Contact> pair in touched)
            {
                if (_contacts.ContainsKey(pair.Key)) continue;
                _contacts[pair.Key] = pair.Value;
                started.Add(pair.Value);
            }
            foreach (Contact c in ended) Send(c, false);
            foreach (Contact c in started) Send(c, true);
        }

        private static void Send(Contact c, bool enter)
        {
            if (c.trigger)
            {
                string message = enter ? "OnTriggerEnter2D" : "OnTriggerExit2D";
                SendTo(c.first, message, c.second);
                SendTo(c.second, message, c.first);
                return;
            }
            string name = enter ? "OnCollisionEnter2D" : "OnCollisionExit2D";
            SendTo(c.first, name, Report(c.first, c.second, c.normal, c, enter));
            SendTo(c.second, name, Report(c.second, c.first, -c.normal, c, enter));
        }

        private static Collision2D Report(Collider2D own, Collider2D other, Vector2 normal, Contact c, bool enter)
        {
            var collision = new Collision2D { collider = other, otherCollider = own };
            // An enter report holds one contact point with only a point and an impulse. Unity can
            // report two points for box against box, and each of its contact points also carries a
            // normal, a separation and a relative velocity.
            collision.contacts = enter
                ? new[] { new ContactPoint2D { point = c.point, normalImpulse = c.impulse } }
                : new ContactPoint2D[0];
            return collision;
        }

        /// <summary>The message goes to the collider's object and, when different, its body's object.</summary>
        private static void SendTo(Collider2D collider, string message, object arg)
        {
            if (collider.destroyed || collider.gameObject == null) return;
            GameObject go = collider.gameObject;
            Rigidbody2D rb = collider.attachedRigidbody;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != go && rb.gameObject != null)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // ---- Queries ----

        internal static List<Collider2D> OverlapCircle(SceneManager.SceneData world, Vector2 point, float radius, int layerMask)
        {
            var found = new List<Collider2D>();
            Shape2D probe = Shape2D.Circle(point, radius);
            foreach (Entry e in LiveColliders(world))
            {
                if ((layerMask & (1 << e.collider.gameObject.layer)) == 0) continue;
                if (Shape2D.Penetration(probe, e.collider.WorldShape(), out Vector2 n, out Vector2 p) >= 0f) found.Add(e.collider);
            }
            return found;
        }

        /// <summary>The colliders of the default world under a point, for the pointer's mouse messages.</summary>
        internal static List<Collider2D> OverlapPoint(Vector2 point)
        {
            var found = new List<Collider2D>();
            foreach (Entry e in LiveColliders(null))
                if (e.collider.WorldShape().Contains(point)) found.Add(e.collider);
            return found;
        }

        internal static RaycastHit2D Raycast(SceneManager.SceneData world, Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            if (direction == Vector2.zero) return best;
            Vector2 dir = direction.normalized;
            float bestDistance = float.MaxValue;
            foreach (Entry e in LiveColliders(world))
            {
                if ((layerMask & (1 << e.collider.gameObject.layer)) == 0) continue;
                if (!e.collider.WorldShape().Raycast(origin, dir, distance, out float d)) continue;
                if (d >= bestDistance) continue;
                bestDistance = d;
                // This stub's hit holds only the collider and the point. Unity's RaycastHit2D also
                // gives the distance, normal and fraction.
                best = new RaycastHit2D { collider = e.collider, point = origin + dir * d };
            }
            return best;
        }
    }
}
