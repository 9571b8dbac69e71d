// Stand-in for the engine's 2D physics geometry: the world shape of a circle or (rotated) box
// collider, with the contact, raycast and extent tests that PhysicsWorld2D uses.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only circles and rotated boxes are modelled. Unity's polygon, capsule and edge colliders
    /// have no counterpart here, and the edge radius of Unity's box colliders is not taken into
    /// account.
    /// </summary>
    internal struct Shape2D
    {
        public bool isCircle;
        public Vector2 center;
        public float radius;
        public Vector2 half;
        public Vector2 axisX;
        public Vector2 axisY;

        public static Shape2D Circle(Vector2 center, float radius)
        {
            Shape2D s = new Shape2D();
            s.isCircle = true;
            s.center = center;
            s.radius = radius;
            return s;
        }

        public static Shape2D Box(Vector2 center, Vector2 half, float angle)
        {
            Shape2D s = new Shape2D();
            s.center = center;
            s.half = half;
            s.axisX = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            s.axisY = new Vector2(-s.axisX.y, s.axisX.x);
            return s;
        }

        /// <summary>Half size of the axis-aligned box around the shape.</summary>
        public Vector2 Extents()
        {
            if (isCircle) return new Vector2(radius, radius);
            return new Vector2(half.x * Mathf.Abs(axisX.x) + half.y * Mathf.Abs(axisY.x),
                half.x * Mathf.Abs(axisX.y) + half.y * Mathf.Abs(axisY.y));
        }

        /// <summary>
        /// Separation test of a against b. Returns the penetration depth (negative when apart: minus
        /// the gap), the normal pointing from b toward a and a contact point on b's surface.
        /// </summary>
        public static float Penetration(Shape2D a, Shape2D b, out Vector2 normal, out Vector2 point)
        {
            if (a.isCircle && b.isCircle) return CircleCircle(a, b, out normal, out point);
            if (a.isCircle) return CircleBox(a, b, out normal, out point);
            if (b.isCircle)
            {
                float pen = CircleBox(b, a, out normal, out point);
                normal = -normal;
                point += normal * pen;
                return pen;
            }
            return BoxBox(a, b, out normal, out point);
        }

        private static float CircleCircle(Shape2D a, Shape2D b, out Vector2 normal, out Vector2 point)
        {
            Vector2 d = a.center - b.center;
            float dist = d.magnitude;
            normal = dist > 1e-6f ? d / dist : Vector2.up;
            point = b.center + normal * b.radius;
            return a.radius + b.radius - dist;
        }

        private static float CircleBox(Shape2D c, Shape2D box, out Vector2 normal, out Vector2 point)
        {
            Vector2 p = c.center - box.center;
            float lx = Vector2.Dot(p, box.axisX);
            float ly = Vector2.Dot(p, box.axisY);
            float qx = Mathf.Clamp(lx, -box.half.x, box.half.x);
            float qy = Mathf.Clamp(ly, -box.half.y, box.half.y);
            Vector2 local;
            float pen;
            if (qx == lx && qy == ly)
            {
                // Centre inside the box: leave through the nearest side.
                float dx = box.half.x - Mathf.Abs(lx);
                float dy = box.half.y - Mathf.Abs(ly);
                if (dx < dy)
                {
                    local = new Vector2(lx < 0 ? -1f : 1f, 0f);
                    qx = local.x * box.half.x;
                    pen = dx + c.radius;
                }
                else
                {
                    local = new Vector2(0f, ly < 0 ? -1f : 1f);
                    qy = local.y * box.half.y;
                    pen = dy + c.radius;
                }
            }
            else
            {
                Vector2 diff = new Vector2(lx - qx, ly - qy);
                float dist = diff.magnitude;
                local = diff / dist;
                pen = c.radius - dist;
            }
            normal = box.axisX * local.x + box.axisY * local.y;
            point = box.center + box.axisX * qx + box.axisY * qy;
            return pen;
        }

        private static float BoxBox(Shape2D a, Shape2D b, out Vector2 normal, out Vector2 point)
        {
            Vector2 d = a.center - b.center;
            Vector2[] axes = { a.axisX, a.axisY, b.axisX, b.axisY };
            float best = float.MaxValue;
            normal = Vector2.up;
            float reachA = 0f;
            foreach (Vector2 axis in axes)
            {
                float ra = a.half.x * Mathf.Abs(Vector2.Dot(a.axisX, axis)) + a.half.y * Mathf.Abs(Vector2.Dot(a.axisY, axis));
                float rb = b.half.x * Mathf.Abs(Vector2.Dot(b.axisX, axis)) + b.half.y * Mathf.Abs(Vector2.Dot(b.axisY, axis));
                float along = Vector2.Dot(d, axis);
                float overlap = ra + rb - Mathf.Abs(along);
                if (overlap < best)
                {
                    best = overlap;
                    normal = along < 0 ? -axis : axis;
                    reachA = ra;
                }
            }
            // A single point, halfway through the overlap along the axis with the least overlap,
            // stands for the whole contact. Unity's box-against-box contacts can give two points.
            point = a.center - normal * (reachA - best * 0.5f);
            return best;
        }

        /// <summary>True when the point lies inside or on the shape.</summary>
        public bool Contains(Vector2 p)
        {
            Vector2 d = p - center;
            if (isCircle) return d.sqrMagnitude <= radius * radius;
            return Mathf.Abs(Vector2.Dot(d, axisX)) <= half.x && Mathf.Abs(Vector2.Dot(d, axisY)) <= half.y;
        }

        /// <summary>
        /// Ray test: the distance along the unit direction to the first point of the shape within
        /// maxDistance (0 when the origin is inside).
        /// </summary>
        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance)
        {
            distance = 0f;
            if (Contains(origin)) return true;
            if (isCircle)
            {
                Vector2 m = origin - center;
                float b = Vector2.Dot(m, dir);
                float c = m.sqrMagnitude - radius * radius;
                float disc = b * b - c;
                if (b > 0f || disc < 0f) return false;
                distance = -b - Mathf.Sqrt(disc);
                return distance <= maxDistance;
            }
            // Slab test in the box's own axes.
            Vector2 o = origin - center;
            float[] org = { Vector2.Dot(o, axisX), Vector2.Dot(o, axisY) };
            float[] dr = { Vector2.Dot(dir, axisX), Vector2.Dot(dir, axisY) };
            float[] h = { half.x, half.y };
            float tMin = 0f;
            float tMax = maxDistance;
            bool entered = false;
            for (int i = 0; i < 2; i++)
            {
                if (Mathf.Abs(dr[i]) < 1e-8f)
                {
                    if (Mathf.Abs(org[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - org[i]) / dr[i];
                float t2 = (h[i] - org[i]) / dr[i];
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    entered = true;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return entered;
        }
    }
}
