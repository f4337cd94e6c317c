// Stand-in for Unity's engine (UnityEngine): physics queries, rigidbody motion and trigger/collision messages (no contact solver).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        // Contacts of the last step: pair -> true for a trigger contact, false for a collision.
        static Dictionary<Pair, bool> s_Contacts = new Dictionary<Pair, bool>();

        internal static Collider[] LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = o as Collider;
                if (c != null && c.IsLive) list.Add(c);
            }
            return list.ToArray();
        }

        static bool InMask(Collider c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

        // Unity 4: tests the colliders' bounding boxes against the sphere; triggers included.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in LiveColliders())
                if (InMask(c, layerMask) && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                    result.Add(c);
            return result.ToArray();
        }

        // Rays hit triggers too (Unity 4 default), but not colliders that contain the origin.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in RaycastAll(ray, distance, layerMask))
            {
                if (!found || h.distance < hitInfo.distance) hitInfo = h;
                found = true;
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
            {
                RaycastHit h;
                if (InMask(c, layerMask) && c.Raycast(ray, out h, distance)) hits.Add(h);
            }
            // Hits come back sorted by distance in this stub; Unity does not promise any order for
            // RaycastAll.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Called by Engine.Frame once per frame: moves rigidbodies, then sends
        // OnTrigger/OnCollision Enter/Stay/Exit for the pairs that touch.
        internal static void Step()
        {
            // Rigidbodies move once per rendered frame by Time.deltaTime here, unlike Unity, which
            // steps physics in fixed steps of Time.fixedDeltaTime.
            float dt = Time.deltaTime;
            Collider[] cols = LiveColliders();
            int n = cols.Length;
            Rigidbody[] bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++) bodies[i] = cols[i].attachedRigidbody;
            foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody)))
            {
                Rigidbody rb = o as Rigidbody;
                if (rb == null || rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                rb.Integrate(dt);
                PushOut(rb, cols, bodies);
            }

            Shape[] shapes = new Shape[n];
            Bounds[] boxes = new Bounds[n];
            int[] order = new int[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = cols[i].GetShape();
                boxes[i] = shapes[i].Bounds();
                boxes[i].extents += new Vector3(0.01f, 0.01f, 0.01f);
                order[i] = i;
            }
            Array.Sort(order, (a, b) => boxes[a].min.x.CompareTo(boxes[b].min.x));

            Dictionary<Pair, bool> now = new Dictionary<Pair, bool>();
            for (int oi = 0; oi < n; oi++)
            {
                int i = order[oi];
                float maxX = boxes[i].max.x;
                for (int oj = oi + 1; oj < n && boxes[order[oj]].min.x <= maxX; oj++)
                {
                    int j = order[oj];
                    bool trigger;
                    if (!Interacts(cols[i], cols[j], bodies[i], bodies[j], out trigger)) continue;
                    if (!boxes[i].Intersects(boxes[j]) || !Shape.Overlap(shapes[i], shapes[j])) continue;
                    now[new Pair(cols[i], cols[j])] = trigger;
                }
            }

            List<KeyValuePair<Pair, string>> events = new List<KeyValuePair<Pair, string>>();
            foreach (KeyValuePair<Pair, bool> kv in now)
            {
                bool was;
                bool stay = s_Contacts.TryGetValue(kv.Key, out was) && was == kv.Value;
                events.Add(new KeyValuePair<Pair, string>(kv.Key, (kv.Value ? "OnTrigger" : "OnCollision") + (stay ? "Stay" : "Enter")));
            }
            foreach (KeyValuePair<Pair, bool> kv in s_Contacts)
            {
                // As in Unity 4, a disabled, deactivated or destroyed collider gets no Exit.
                if (now.ContainsKey(kv.Key) || !kv.Key.a.IsLive || !kv.Key.b.IsLive) continue;
                events.Add(new KeyValuePair<Pair, string>(kv.Key, (kv.Value ? "OnTrigger" : "OnCollision") + "Exit"));
            }
            s_Contacts = now;

            foreach (KeyValuePair<Pair, string> e in events)
            {
                bool trigger = e.Value.StartsWith("OnTrigger", StringComparison.Ordinal);
                Notify(e.Key.a, e.Key.b, e.Value, trigger);
                Notify(e.Key.b, e.Key.a, e.Value, trigger);
            }
        }

        // Minimal contact response: a moving body's round colliders are pushed out of static or
        // kinematic colliders and lose the velocity that points into them.
        static void PushOut(Rigidbody rb, Collider[] cols, Rigidbody[] bodies)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                // Box colliders on a moving body are never pushed out of anything in this stub,
                // unlike Unity, where every collider shape of a rigidbody takes part in contact
                // response.
                if (bodies[i] != rb || cols[i].isTrigger || cols[i] is BoxCollider) continue;
                for (int j = 0; j < cols.Length; j++)
                {
                    // Two non-kinematic rigidbodies are never pushed apart here; they only overlap
                    // and get collision messages, unlike Unity, which resolves contacts between
                    // dynamic bodies.
                    if (cols[j].isTrigger || bodies[j] == rb || (bodies[j] != null && !bodies[j].isKinematic)) continue;
                    Vector3 push, point;
                    if (!Shape.Penetration(cols[i].GetShape(), cols[j].GetShape(), out push, out point)) continue;
                    rb.transform.position += push;
                    Vector3 nrm = push.normalized;
                    float into = Vector3.Dot(rb.velocity, nrm);
                    // Only the inward part of the velocity is removed, with no bounce or friction,
                    // unlike Unity, where physic materials set both.
                    if (into < 0f) rb.velocity -= nrm * into;
                }
            }
        }

        // Message to the collider's object and, if elsewhere, to its rigidbody's object.
        static void Notify(Collider self, Collider other, string message, bool trigger)
        {
            if (self == null || other == null) return;
            object arg = trigger ? (object)other : new Collision(other);
            GameObject go = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != go && self != null && rb != null)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // Unity's rules: triggers need a rigidbody or controller on one side; collisions need a
        // non-kinematic rigidbody on one side. Colliders of one body never touch each other.
        static bool Interacts(Collider a, Collider b, Rigidbody ra, Rigidbody rb, out bool trigger)
        {
            trigger = a.isTrigger || b.isTrigger;
            if (a.gameObject == b.gameObject || (ra != null && ra == rb)) return false;
            CharacterController ca = a as CharacterController, cb = b as CharacterController;
            if (trigger) return ra != null || rb != null || ca != null || cb != null;
            if ((ca != null && !ca.detectCollisions) || (cb != null && !cb.detectCollisions)) return false;
            return (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
        }

        // Ray against the box [-h, h] (ray in box coordinates): entry and exit distances.
        internal static bool RaySlab(Vector3 o, Vector3 d, Vector3 h, out float tMin, out float tMax)
        {
            tMin = float.NegativeInfinity;
            tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-9f)
                {
                    if (o[i] < -h[i] || o[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            return true;
        }

        struct Pair : IEquatable<Pair>
        {
            public readonly Collider a, b;

            public Pair(Collider x, Collider y)
            {
                if (x.GetInstanceID() < y.GetInstanceID()) { a = x; b = y; } else { a = y; b = x; }
            }

            public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
            public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
            public override int GetHashCode() { return a.GetInstanceID() * 31 + b.GetInstanceID(); }
        }
    }

    // World-space collision shape: a capsule (segment p0-p1 plus radius; a sphere when p0 == p1)
    // or an oriented box (center, unit axes, half extents).
    internal struct Shape
    {
        // Shapes closer than this count as touching (Unity's default contact offset).
        const float ContactOffset = 0.01f;

        public bool isBox;
        public Vector3 p0, p1;
        public float radius;
        public Vector3 center, ax, ay, az, half;

        public static Shape Capsule(Vector3 p0, Vector3 p1, float r)
        {
            Shape s = new Shape();
            s.p0 = p0; s.p1 = p1; s.radius = r; s.center = (p0 + p1) * 0.5f;
            return s;
        }

        public static Shape Box(Vector3 center, Vector3 ax, Vector3 ay, Vector3 az, Vector3 half)
        {
            Shape s = new Shape();
            s.isBox = true; s.center = center; s.ax = ax; s.ay = ay; s.az = az; s.half = half;
            return s;
        }

        Vector3 Axis(int i) { return i == 0 ? ax : (i == 1 ? ay : az); }

        public Bounds Bounds()
        {
            if (!isBox)
            {
                Vector3 r = new Vector3(radius, radius, radius);
                Bounds b = new Bounds();
                b.SetMinMax(Vector3.Min(p0, p1) - r, Vector3.Max(p0, p1) + r);
                return b;
            }
            Vector3 e = new Vector3(
                Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
            return new Bounds(center, e * 2f);
        }

        Vector3 ToLocal(Vector3 p) { Vector3 d = p - center; return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az)); }
        Vector3 ToWorld(Vector3 l) { return center + ax * l.x + ay * l.y + az * l.z; }

        Vector3 ClosestOnBox(Vector3 p)
        {
            Vector3 l = ToLocal(p);
            return ToWorld(new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z)));
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1E-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // Closest points between segments p1-q1 and p2-q2.
        static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1E-12f && e < 1E-12f) { s = t = 0f; }
            else if (a < 1E-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1E-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1E-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Closest points between a segment and this box (alternating projection between convex sets).
        void SegmentBox(Vector3 a, Vector3 b, out Vector3 onSeg, out Vector3 onBox)
        {
            onSeg = ClosestOnSegment(a, b, center);
            onBox = ClosestOnBox(onSeg);
            for (int i = 0; i < 24; i++)
            {
                Vector3 s = ClosestOnSegment(a, b, onBox);
                Vector3 q = ClosestOnBox(s);
                bool done = (s - onSeg).sqrMagnitude < 1E-12f;
                onSeg = s; onBox = q;
                if (done) break;
            }
        }

        public static bool Overlap(Shape s, Shape o)
        {
            if (!s.isBox && !o.isBox)
            {
                Vector3 c1, c2;
                SegmentSegment(s.p0, s.p1, o.p0, o.p1, out c1, out c2);
                float r = s.radius + o.radius + ContactOffset;
                return (c1 - c2).sqrMagnitude <= r * r;
            }
            if (s.isBox && o.isBox) return BoxBox(s, o);
            Shape box = s.isBox ? s : o, cap = s.isBox ? o : s;
            Vector3 onSeg, onBox;
            box.SegmentBox(cap.p0, cap.p1, out onSeg, out onBox);
            float cr = cap.radius + ContactOffset;
            return (onSeg - onBox).sqrMagnitude <= cr * cr;
        }

        // Separating axis test for two oriented boxes.
        static bool BoxBox(Shape a, Shape b)
        {
            Vector3 t = b.center - a.center;
            Vector3[] axes = new Vector3[15];
            int n = 0;
            for (int i = 0; i < 3; i++) { axes[n++] = a.Axis(i); axes[n++] = b.Axis(i); }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    axes[n++] = Vector3.Cross(a.Axis(i), b.Axis(j));
            foreach (Vector3 l in axes)
            {
                if (l.sqrMagnitude < 1E-10f) continue;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += a.half[i] * Math.Abs(Vector3.Dot(a.Axis(i), l));
                    rb += b.half[i] * Math.Abs(Vector3.Dot(b.Axis(i), l));
                }
                if (Math.Abs(Vector3.Dot(t, l)) > ra + rb + ContactOffset * l.magnitude) return false;
            }
            return true;
        }

        // Push that moves capsule s out of o (o a capsule or box); point is the contact on o.
        public static bool Penetration(Shape s, Shape o, out Vector3 push, out Vector3 point)
        {
            push = Vector3.zero;
            point = Vector3.zero;
            if (s.isBox) return false;
            Vector3 onSeg, onOther;
            float r = s.radius;
            if (!o.isBox)
            {
                SegmentSegment(s.p0, s.p1, o.p0, o.p1, out onSeg, out onOther);
                r += o.radius;
            }
            else o.SegmentBox(s.p0, s.p1, out onSeg, out onOther);
            Vector3 d = onSeg - onOther;
            float dist = d.magnitude;
            if (dist >= r) return false;
            if (dist > 1E-5f)
            {
                push = d / dist * (r - dist);
                point = o.isBox ? onOther : onOther + d / dist * o.radius;
                return true;
            }
            if (!o.isBox)
            {
                push = Vector3.up * r;
                point = onOther;
                return true;
            }
            // Segment inside the box: leave through the nearest face.
            Vector3 l = o.ToLocal(onSeg);
            int best = 0;
            float bestPen = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float pen = o.half[i] - Math.Abs(l[i]);
                if (pen < bestPen) { bestPen = pen; best = i; }
            }
            Vector3 n = o.Axis(best) * (l[best] >= 0f ? 1f : -1f);
            push = n * (bestPen + r);
            point = onSeg + n * bestPen;
            return true;
        }

        // Entry distance of a ray (unit direction); false when missed or when the origin is inside.
        public bool Raycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (isBox)
            {
                Vector3 lo = ToLocal(o);
                Vector3 ld = new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
                float tMin, tMax;
                if (!Physics.RaySlab(lo, ld, half, out tMin, out tMax) || tMin < 0f) return false;
                t = tMin;
                Vector3 hit = lo + ld * t;
                int best = 0;
                float bestGap = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float gap = Math.Abs(Math.Abs(hit[i]) - half[i]);
                    if (gap < bestGap) { bestGap = gap; best = i; }
                }
                normal = Axis(best) * (hit[best] >= 0f ? 1f : -1f);
                return true;
            }
            if ((ClosestOnSegment(p0, p1, o) - o).sqrMagnitude <= radius * radius) return false;
            bool found = false;
            float best2 = float.PositiveInfinity;
            float tc;
            if (RaySphere(o, d, p0, radius, out tc) && tc < best2) { best2 = tc; found = true; }
            if (RaySphere(o, d, p1, radius, out tc) && tc < best2) { best2 = tc; found = true; }
            Vector3 axis = p1 - p0;
            float len = axis.magnitude;
            if (len > 1E-6f)
            {
                Vector3 u = axis / len, m = o - p0;
                Vector3 mp = m - u * Vector3.Dot(m, u), dp = d - u * Vector3.Dot(d, u);
                float a = dp.sqrMagnitude, b = Vector3.Dot(mp, dp), c = mp.sqrMagnitude - radius * radius;
                float disc = b * b - a * c;
                if (a > 1E-12f && disc >= 0f)
                {
                    tc = (-b - (float)Math.Sqrt(disc)) / a;
                    float along = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && along >= 0f && along <= len && tc < best2) { best2 = tc; found = true; }
                }
            }
            if (!found) return false;
            t = best2;
            Vector3 p = o + d * t;
            normal = (p - ClosestOnSegment(p0, p1, p)).normalized;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            t = 0f;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }
    }
}
