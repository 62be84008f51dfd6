// Stand-in for UnityEngine (Collider2D and the 2D collider shapes): plain engine replacement so the game's scripts run on .NET; shapes feed the Physics2D queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal bool Simulated { get { var rb = attachedRigidbody; return rb == null || rb.simulated; } }
        internal abstract Physics2D.Prim[] WorldPrims();
        internal virtual List<Vector2[]> Interior() => null;
        private Matrix4x4 m_W;
        internal void Begin() { m_W = transform.localToWorldMatrix; }
        internal Vector2 W(Vector2 local) => m_W.MultiplyPoint3x4(local + offset);
        internal float WScale => Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));

        public Bounds bounds
        {
            get
            {
                var prims = WorldPrims(); if (prims.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector2 mn = Vector2.positiveInfinity, mx = Vector2.negativeInfinity;
                foreach (var p in prims) foreach (var v in p.p) { mn = Vector2.Min(mn, v - Vector2.one * p.r); mx = Vector2.Max(mx, v + Vector2.one * p.r); }
                var c = (mn + mx) * 0.5f;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), mx - mn);
            }
        }
        public ColliderDistance2D Distance(Collider2D collider) => Geo.Distance(this, collider);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity, bool ignoreSiblingColliders = true) => Physics2D.ColliderCast(this, direction, contactFilter, results, distance, ignoreSiblingColliders);
        /// <summary>
        /// Tests overlap geometrically at the moment of the call; Unity answers from the contacts
        /// found in the last physics update.
        /// </summary>
        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            if (!isActiveAndEnabled || !Simulated) return false;
            foreach (var c in Physics2D.Colliders(layerMask))
                if (c != this && c.Simulated && Physics2D.Touching(this, c)) return true;
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        internal override Physics2D.Prim[] WorldPrims()
        {
            Begin();
            var h = size * 0.5f;
            return new[] { new Physics2D.Prim { p = new[] { W(new Vector2(-h.x, -h.y)), W(new Vector2(h.x, -h.y)), W(new Vector2(h.x, h.y)), W(new Vector2(-h.x, h.y)) }, r = edgeRadius == 0f ? 0f : edgeRadius * WScale } };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Physics2D.Prim[] WorldPrims() { Begin(); return new[] { new Physics2D.Prim { p = new[] { W(Vector2.zero) }, r = Mathf.Abs(radius) * WScale } }; }
    }

    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };
        public int pathCount { get => paths.Count; set { var l = new List<Vector2[]>(paths); while (l.Count < value) l.Add(new Vector2[0]); if (l.Count > value) l.RemoveRange(value, l.Count - value); paths = l; } }
        public Vector2[] points { get => pathCount > 0 ? GetPath(0) : new Vector2[0]; set { if (pathCount == 0) pathCount = 1; SetPath(0, value); } }
        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();
        public void SetPath(int index, Vector2[] points) { paths = new List<Vector2[]>(paths); paths[index] = (Vector2[])points.Clone(); }
        private Vector2[] World(Vector2[] path) { var w = new Vector2[path.Length]; for (int i = 0; i < w.Length; i++) w[i] = W(path[i]); return w; }
        private static bool Convex(Vector2[] p)
        {
            int sign = 0;
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = p[(i + 1) % p.Length] - p[i], b = p[(i + 2) % p.Length] - p[(i + 1) % p.Length];
                float c = a.x * b.y - a.y * b.x; int s = c > 1e-7f ? 1 : c < -1e-7f ? -1 : 0;
                if (s != 0) { if (sign != 0 && s != sign) return false; sign = s; }
            }
            return true;
        }
        internal override Physics2D.Prim[] WorldPrims()
        {
            Begin();
            var prims = new List<Physics2D.Prim>();
            foreach (var path in paths)
            {
                if (path.Length == 0) continue;
                var w = World(path);
                if (w.Length < 3 || Convex(w)) { prims.Add(new Physics2D.Prim { p = w }); continue; }
                for (int i = 0; i < w.Length; i++) prims.Add(new Physics2D.Prim { p = new[] { w[i], w[(i + 1) % w.Length] } });
            }
            return prims.ToArray();
        }
        internal override List<Vector2[]> Interior()
        {
            Begin();
            List<Vector2[]> r = null;
            foreach (var path in paths) if (path.Length >= 3 && !Convex(path)) (r ??= new List<Vector2[]>()).Add(World(path));
            return r;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public float edgeRadius { get; set; }
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set => m_Points = value == null || value.Length < 2 ? m_Points : (Vector2[])value.Clone(); }
        internal override Physics2D.Prim[] WorldPrims()
        {
            Begin();
            var r = new Physics2D.Prim[m_Points.Length - 1]; float er = edgeRadius == 0f ? 0f : edgeRadius * WScale;
            for (int i = 0; i < r.Length; i++) r[i] = new Physics2D.Prim { p = new[] { W(m_Points[i]), W(m_Points[i + 1]) }, r = er };
            return r;
        }
    }
}
