// Stand-in for UnityEngine (Physics2D queries, RaycastHit2D, Rigidbody2D, joints, collisions): plain engine replacement so the game's scripts run on .NET; queries answer from collider geometry, no dynamics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum CollisionDetectionMode2D { Discrete = 0 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum CapsuleDirection2D { Vertical = 0 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezeAll = 7 }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public struct ColliderDistance2D
    {
        public float distance { get; set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool simulated { get; set; } = true;
        public RigidbodyConstraints2D constraints { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        /// <summary>
        /// Unlike Unity, where the body's position is applied to the transform by the physics step,
        /// this setter writes the transform at once and keeps its z.
        /// </summary>
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }
        /// <summary>
        /// Unlike Unity, which moves the body during the next physics step, this stub teleports it
        /// at once through the position setter.
        /// </summary>
        public void MovePosition(Vector2 position) { this.position = position; }
        public void MoveRotation(float angle) { rotation = angle; }
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            // Unlike Unity, which adds forces during the next simulation step, this stub changes
            // velocity at once. A Force mode is scaled by fixedDeltaTime: 10 units on mass 2 at
            // 0.02 s adds 0.1, and an Impulse adds 5.
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) { AddForce(Quaternion.Euler(0f, 0f, rotation) * relativeForce, mode); }
    }

    public class DistanceJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public float distance { get; set; } = 1f;
        public bool maxDistanceOnly { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        internal struct Prim { public Vector2[] p; public float r; }

        internal static IEnumerable<Collider2D> Colliders(int mask = AllLayers, bool triggers = true)
        {
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if ((mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger) && c.enabled) yield return c;
        }

        private static Prim[] Point() => new[] { new Prim { p = new[] { Vector2.zero }, r = 0f } };
        private static Prim[] Circle(float r) => new[] { new Prim { p = new[] { Vector2.zero }, r = Mathf.Abs(r) } };
        private static Prim[] Box(Vector2 size, float angle)
        {
            var q = Quaternion.Euler(0f, 0f, angle); var h = size * 0.5f;
            return new[] { new Prim { p = new Vector2[] { q * new Vector2(-h.x, -h.y), q * new Vector2(h.x, -h.y), q * new Vector2(h.x, h.y), q * new Vector2(-h.x, h.y) } } };
        }
        private static Prim[] Capsule(Vector2 size, float angle)
        {
            float r = size.x * 0.5f, half = Mathf.Max(0f, size.y * 0.5f - r);
            Vector2 axis = Quaternion.Euler(0f, 0f, angle) * Vector2.up;
            return new[] { new Prim { p = new[] { axis * half, -axis * half }, r = r } };
        }

        private static List<RaycastHit2D> CastAll(Prim[] shape, Vector2 origin, Vector2 direction, float distance, int mask, Collider2D ignore = null, bool triggers = true, List<Vector2[]> shapeInterior = null)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 d = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            float rq = 0f; Vector2 cq = Vector2.zero; int k = 0;
            foreach (var q in shape) foreach (var a in q.p) { cq += a; k++; }
            cq /= Mathf.Max(1, k);
            foreach (var q in shape) foreach (var a in q.p) rq = Mathf.Max(rq, (a - cq).magnitude + q.r);
            var ignoreBody = ignore != null ? ignore.attachedRigidbody : null;
            foreach (var c in Colliders(mask, triggers))
            {
                if (c == ignore) continue;
                var prims = c.WorldPrims(); if (prims.Length == 0) continue;
                Vector2 cc = Vector2.zero; int n = 0; float rc = 0f;
                foreach (var p in prims) foreach (var v in p.p) { cc += v; n++; }
                cc /= n;
                foreach (var p in prims) foreach (var v in p.p) rc = Mathf.Max(rc, (v - cc).magnitude + p.r);
                var o = origin + cq; float t = Mathf.Clamp(Vector2.Dot(cc - o, d), 0f, distance);
                if ((cc - (o + d * t)).sqrMagnitude > (rc + rq) * (rc + rq) + 1e-4f) continue;
                var body = c.attachedRigidbody;
                if ((body != null && !body.simulated) || (ignoreBody != null && body == ignoreBody)) continue;
                if (Geo.Cast(shape, shapeInterior, origin, d, distance, c, prims, out var hit)) hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static RaycastHit2D First(List<RaycastHit2D> hits) => hits.Count > 0 ? hits[0] : default;
        private static int Fill(List<RaycastHit2D> hits, RaycastHit2D[] results) { int n = Math.Min(hits.Count, results.Length); for (int i = 0; i < n; i++) results[i] = hits[i]; return n; }
        private static Collider2D[] Cols(List<RaycastHit2D> hits) { var r = new Collider2D[hits.Count]; for (int i = 0; i < r.Length; i++) r[i] = hits[i].collider; return r; }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => First(CastAll(Point(), origin, direction, distance, layerMask, null, true));
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => CastAll(Point(), origin, direction, distance, layerMask, null, true).ToArray();
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => First(Line(start, end, layerMask));
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => Line(start, end, layerMask).ToArray();
        private static List<RaycastHit2D> Line(Vector2 start, Vector2 end, int layerMask)
        {
            float len = (end - start).magnitude;
            var hits = CastAll(Point(), start, end - start, len, layerMask, null, true);
            for (int i = 0; i < hits.Count; i++) { var h = hits[i]; h.fraction = len > 0f ? h.distance / len : 0f; hits[i] = h; }
            return hits;
        }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => First(CastAll(Circle(radius), origin, direction, distance, layerMask, null, true));
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => CastAll(Circle(radius), origin, direction, distance, layerMask, null, true).ToArray();
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Fill(CastAll(Circle(radius), origin, direction, distance, layerMask, null, true), results);
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => First(CastAll(Box(size, angle), origin, direction, distance, layerMask, null, true));
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => CastAll(Box(size, angle), origin, direction, distance, layerMask, null, true).ToArray();
        /// <summary>
        /// The capsuleDirection argument is ignored: the long axis is always the rotated up axis.
        /// This matches Unity only for Vertical, which is the only value this stub defines.
        /// </summary>
        public static RaycastHit2D CapsuleCast(Vector2 origin, Vector2 size, CapsuleDirection2D capsuleDirection, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => First(CastAll(Capsule(size, angle), origin, direction, distance, layerMask, null, true));
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) => Cols(CastAll(Box(size, angle), point, Vector2.zero, 0f, layerMask, null, true));
        /// <summary>
        /// This is private here, unlike Unity, where OverlapCircleAll is public.
        /// </summary>
        private static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => Cols(CastAll(Circle(radius), point, Vector2.zero, 0f, layerMask, null, true));
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            var c = OverlapCircleAll(point, radius, layerMask); int n = Math.Min(c.Length, results.Length);
            Array.Copy(c, results, n); return n;
        }

        internal static int ColliderCast(Collider2D self, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance, bool ignoreSiblings)
        {
            var shape = self.WorldPrims();
            var hits = CastAll(shape, Vector2.zero, direction, distance, filter.useLayerMask ? filter.layerMask.value : AllLayers, ignoreSiblings ? self : null, false, self.Interior());
            hits.RemoveAll(h => h.collider == self);
            return Fill(hits, results);
        }

        internal static bool Touching(Collider2D a, Collider2D b, float slop = 0.01f) => Geo.Distance(a, b).distance <= slop;
    }

    internal static class Geo
    {
        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        public static Vector2[] Hull(List<Vector2> pts)
        {
            pts.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var u = new List<Vector2>();
            foreach (var p in pts) if (u.Count == 0 || (u[u.Count - 1] - p).sqrMagnitude > 1e-12f) u.Add(p);
            if (u.Count < 3) return u.ToArray();
            var h = new Vector2[u.Count * 2]; int k = 0;
            for (int i = 0; i < u.Count; i++) { while (k >= 2 && Cross(h[k - 1] - h[k - 2], u[i] - h[k - 2]) <= 0) k--; h[k++] = u[i]; }
            for (int i = u.Count - 2, t = k + 1; i >= 0; i--) { while (k >= t && Cross(h[k - 1] - h[k - 2], u[i] - h[k - 2]) <= 0) k--; h[k++] = u[i]; }
            Array.Resize(ref h, Math.Max(1, k - 1));
            return h;
        }

        private static Vector2 SegClosest(Vector2 q, Vector2 a, Vector2 b)
        {
            var e = b - a; float l = e.sqrMagnitude;
            return l < 1e-12f ? a : a + e * Mathf.Clamp01(Vector2.Dot(q - a, e) / l);
        }

        public static float SignedDist(Vector2 q, Vector2[] h, out Vector2 closest)
        {
            closest = h[0]; float best = (q - h[0]).magnitude;
            if (h.Length == 1) return best;
            bool inside = h.Length >= 3;
            for (int i = 0; i < h.Length; i++)
            {
                Vector2 a = h[i], b = h[(i + 1) % h.Length];
                if (h.Length == 2 && i == 1) break;
                var c = SegClosest(q, a, b); float d = (q - c).magnitude;
                if (d < best) { best = d; closest = c; }
                if (Cross(b - a, q - a) < 0) inside = false;
            }
            return inside ? -best : best;
        }

        public static bool Ray(Vector2 o, Vector2 d, float maxT, Vector2[] h, float R, out float t, out Vector2 n)
        {
            t = float.PositiveInfinity; n = Vector2.zero;
            int edges = h.Length >= 3 ? h.Length : h.Length == 2 ? 2 : 0;
            for (int i = 0; i < edges; i++)
            {
                Vector2 a = h.Length == 2 ? h[i] : h[i], b = h.Length == 2 ? h[1 - i] : h[(i + 1) % h.Length];
                var e = b - a; if (e.sqrMagnitude < 1e-12f) continue;
                var nr = new Vector2(e.y, -e.x).normalized;
                float den = Vector2.Dot(d, nr); if (den >= 0f) continue;
                var a2 = a + nr * R;
                float ti = Vector2.Dot(a2 - o, nr) / den; if (ti < 0f || ti >= t) continue;
                float s = Vector2.Dot(o + d * ti - a2, e) / e.sqrMagnitude; if (s < 0f || s > 1f) continue;
                t = ti; n = nr;
            }
            if (R > 0f)
                foreach (var v in h)
                {
                    var m = o - v; float b = Vector2.Dot(m, d), c = m.sqrMagnitude - R * R;
                    float disc = b * b - c; if (disc < 0f) continue;
                    float ti = -b - Mathf.Sqrt(disc); if (ti < 0f || ti >= t) continue;
                    t = ti; n = (o + d * ti - v) / R;
                }
            return t <= maxT;
        }

        private static bool InPoly(Vector2 q, Vector2[] poly)
        {
            bool c = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > q.y) != (poly[j].y > q.y) && q.x < (poly[j].x - poly[i].x) * (q.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) c = !c;
            return c;
        }

        private static bool InInterior(Vector2 q, List<Vector2[]> interior)
        {
            if (interior == null) return false;
            bool c = false;
            foreach (var p in interior) if (p.Length >= 3 && InPoly(q, p)) c = !c;
            return c;
        }

        private static Vector2[] Minkowski(Physics2D.Prim q, Physics2D.Prim c)
        {
            if (q.p.Length == 1)
            {
                int n = c.p.Length; var r = new Vector2[n]; float area = 0f;
                for (int i = 0; i < n; i++) { r[i] = c.p[i] - q.p[0]; area += Cross(c.p[i], c.p[(i + 1) % n]); }
                if (area < 0f) Array.Reverse(r);
                return r;
            }
            var pts = new List<Vector2>(q.p.Length * c.p.Length);
            foreach (var b in c.p) foreach (var a in q.p) pts.Add(b - a);
            return Hull(pts);
        }

        private static Vector2 Closest(Vector2 q, Physics2D.Prim[] prims, List<Vector2[]> interior)
        {
            if (InInterior(q, interior)) return q;
            Vector2 best = q; float bd = float.PositiveInfinity;
            foreach (var c in prims)
            {
                var h = Hull(new List<Vector2>(c.p));
                float sd = SignedDist(q, h, out var cp);
                if (sd - c.r <= 0f) return q;
                if (sd - c.r < bd) { bd = sd - c.r; best = cp + (q - cp).normalized * c.r; }
            }
            return best;
        }

        public static bool Cast(Physics2D.Prim[] shape, List<Vector2[]> shapeInterior, Vector2 o, Vector2 d, float distance, Collider2D col, Physics2D.Prim[] prims, out RaycastHit2D hit)
        {
            hit = default;
            var interior = col.Interior();
            bool start = false;
            foreach (var q in shape) foreach (var a in q.p) if (InInterior(o + a, interior)) start = true;
            if (shapeInterior != null) foreach (var c in prims) foreach (var v in c.p) if (InInterior(v - o, shapeInterior)) start = true;
            float bt = float.PositiveInfinity; Vector2 bn = Vector2.zero; Physics2D.Prim bq = default;
            foreach (var q in shape)
                foreach (var c in prims)
                {
                    if (start) break;
                    var m = Minkowski(q, c); float R = q.r + c.r;
                    if (SignedDist(o, m, out _) <= R + 1e-6f) { start = true; break; }
                    if (d == Vector2.zero) continue;
                    if (Ray(o, d, distance, m, R, out float t, out var n) && t < bt) { bt = t; bn = n; bq = q; }
                }
            if (!start && float.IsPositiveInfinity(bt)) return false;
            if (start)
            {
                Vector2 center = Vector2.zero; int k = 0; foreach (var q in shape) foreach (var a in q.p) { center += a; k++; } center = o + center / Mathf.Max(1, k);
                var p = Closest(center, prims, interior);
                var nn = (center - p).sqrMagnitude > 1e-10f ? (center - p).normalized : -d;
                hit = new RaycastHit2D { collider = col, point = p, normal = nn, distance = 0f, fraction = 0f };
                return true;
            }
            Vector2 sup = Vector2.zero; int cnt = 0; float best = float.NegativeInfinity;
            foreach (var a in bq.p) { float s = Vector2.Dot(a, -bn); if (s > best + 1e-4f) { best = s; sup = a; cnt = 1; } else if (s > best - 1e-4f) { sup += a; cnt++; } }
            sup /= Mathf.Max(1, cnt);
            var at = o + d * bt;
            hit = new RaycastHit2D { collider = col, point = at + sup - bn * bq.r, normal = bn, distance = bt, fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : bt / distance };
            return true;
        }

        public static ColliderDistance2D Distance(Collider2D A, Collider2D B)
        {
            var pa = A.WorldPrims(); var pb = B.WorldPrims(); float best = float.PositiveInfinity;
            foreach (var a in pa) foreach (var b in pb) best = Mathf.Min(best, SignedDist(Vector2.zero, Minkowski(a, b), out _) - a.r - b.r);
            var ia = A.Interior(); var ib = B.Interior();
            if (best > 0f && ((ib != null && Array.Exists(pa, p => Array.Exists(p.p, v => InInterior(v, ib)))) || (ia != null && Array.Exists(pb, p => Array.Exists(p.p, v => InInterior(v, ia)))))) best = -best;
            return new ColliderDistance2D { distance = best };
        }
    }
}
