// Stand-in for the physics engine's collision geometry (the engine is not available here): oriented boxes,
// spheres/capsules and heightfields with signed distance, ray/sphere casts and overlap tests; no meshes.
using System;

namespace UnityEngine
{
    internal enum ShapeKind { Box, Round, Terrain }

    // Box: centre c, rotation rot, half extents e. Round: segment a-b with radius r (a sphere when a == b).
    internal struct Shape
    {
        public ShapeKind kind;
        public Vector3 c, e, a, b;
        public Quaternion rot;
        public float r;
        public TerrainData td;
        public Vector3 origin; // terrain corner

        public static Shape Box(Vector3 c, Quaternion rot, Vector3 half) { return new Shape { kind = ShapeKind.Box, c = c, rot = rot, e = half }; }
        public static Shape Round(Vector3 a, Vector3 b, float r) { return new Shape { kind = ShapeKind.Round, a = a, b = b, r = r, c = (a + b) * 0.5f }; }

        public Bounds Aabb()
        {
            switch (kind)
            {
                case ShapeKind.Box:
                    Vector3 x = rot * new Vector3(e.x, 0, 0), y = rot * new Vector3(0, e.y, 0), z = rot * new Vector3(0, 0, e.z);
                    var ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                    return new Bounds(c, ext * 2f);
                case ShapeKind.Round:
                    var bb = new Bounds(a, Vector3.zero); bb.Encapsulate(b); bb.Expand(2f * r); return bb;
                default:
                    var tb = new Bounds(); tb.SetMinMax(origin, origin + td.size); return tb;
            }
        }

        // Signed distance from q to the surface (negative inside), outward normal and closest surface point.
        public float Distance(Vector3 q, out Vector3 normal, out Vector3 closest)
        {
            switch (kind)
            {
                case ShapeKind.Round:
                {
                    Vector3 p = Geo.ClosestOnSegment(a, b, q), v = q - p;
                    float len = v.magnitude;
                    normal = len > 1e-7f ? v / len : Vector3.up;
                    closest = p + normal * r;
                    return len - r;
                }
                case ShapeKind.Box:
                {
                    Quaternion inv = Quaternion.Inverse(rot);
                    Vector3 l = inv * (q - c);
                    Vector3 cl = new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
                    Vector3 diff = l - cl;
                    float len = diff.magnitude;
                    if (len > 1e-7f)
                    {
                        normal = rot * (diff / len);
                        closest = c + rot * cl;
                        return len;
                    }
                    int axis = 0; float best = float.MaxValue;
                    for (int i = 0; i < 3; i++) { float depth = e[i] - Math.Abs(l[i]); if (depth < best) { best = depth; axis = i; } }
                    Vector3 nl = Vector3.zero; nl[axis] = l[axis] >= 0 ? 1f : -1f;
                    normal = rot * nl;
                    Vector3 face = l; face[axis] = nl[axis] * e[axis];
                    closest = c + rot * face;
                    return -best;
                }
                default:
                {
                    Vector3 s = td.size, loc = q - origin;
                    if (loc.x < 0 || loc.z < 0 || loc.x > s.x || loc.z > s.z) { normal = Vector3.up; closest = q; return float.PositiveInfinity; }
                    float h = origin.y + td.GetInterpolatedHeight(loc.x / s.x, loc.z / s.z);
                    normal = td.InterpolatedNormal(loc.x / s.x, loc.z / s.z);
                    closest = new Vector3(q.x, h, q.z);
                    return (q.y - h) * normal.y;
                }
            }
        }
        public float Distance(Vector3 q) { Vector3 n, p; return Distance(q, out n, out p); }

        // Smallest signed distance from the segment a-b to this shape (distance is convex along a segment).
        public float SegmentDistance(Vector3 sa, Vector3 sb, out Vector3 normal, out Vector3 closest, out Vector3 segPoint)
        {
            float lo = 0f, hi = 1f;
            if ((sb - sa).sqrMagnitude > 1e-10f)
                for (int i = 0; i < 40 && hi - lo > 1e-5f; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (Distance(Vector3.LerpUnclamped(sa, sb, m1)) <= Distance(Vector3.LerpUnclamped(sa, sb, m2))) hi = m2; else lo = m1;
                }
            // the ends are checked as well: the terrain is not convex
            segPoint = Vector3.LerpUnclamped(sa, sb, (lo + hi) * 0.5f);
            float d = Distance(segPoint, out normal, out closest);
            foreach (var end in new[] { sa, sb })
            {
                Vector3 n2, c2; float d2 = Distance(end, out n2, out c2);
                if (d2 < d) { d = d2; normal = n2; closest = c2; segPoint = end; }
            }
            return d;
        }
        public float SegmentDistance(Vector3 sa, Vector3 sb) { Vector3 n, c, p; return SegmentDistance(sa, sb, out n, out c, out p); }

        // Ray or sphere sweep from o along unit dir; origin already inside counts as no hit, as in the engine.
        public bool Cast(Vector3 o, Vector3 dir, float radius, float maxDist, out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0; point = Vector3.zero; normal = Vector3.zero;
            if (kind == ShapeKind.Box && radius <= 0f) return RayBox(o, dir, maxDist, out dist, out point, out normal);
            if (kind == ShapeKind.Terrain) return MarchTerrain(o, dir, radius, maxDist, out dist, out point, out normal);
            float t = 0f, prev = float.PositiveInfinity;
            for (int i = 0; i < 256; i++)
            {
                Vector3 q = o + dir * t;
                float d = Distance(q, out normal, out point) - radius;
                if (d <= 1e-4f)
                {
                    if (i == 0) return false;
                    dist = t; point = radius > 0 ? point : q; return true;
                }
                if (d > prev + 1e-6f) return false; // moving away from a convex shape
                prev = d; t += d;
                if (t > maxDist) return false;
            }
            return false;
        }

        bool RayBox(Vector3 o, Vector3 dir, float maxDist, out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0; point = Vector3.zero; normal = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 lo = inv * (o - c), ld = inv * dir;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-9f) { if (lo[i] < -e[i] || lo[i] > e[i]) return false; continue; }
                float t1 = (-e[i] - lo[i]) / ld[i], t2 = (e[i] - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMin < 0f || axis < 0 || tMin > maxDist) return false;
            Vector3 nl = Vector3.zero; nl[axis] = sign;
            normal = rot * nl; dist = tMin; point = o + dir * tMin;
            return true;
        }

        bool MarchTerrain(Vector3 o, Vector3 dir, float radius, float maxDist, out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0; point = Vector3.zero; normal = Vector3.zero;
            Bounds box = Aabb(); box.Expand(2f * radius + 0.02f);
            float enter = 0f;
            if (!box.Contains(o) && !box.IntersectRay(new Ray(o, dir), out enter)) return false;
            if (Distance(o) - radius <= 0f) return false;
            Vector3 s = td.size;
            float cell = Math.Max(0.05f, Math.Min(s.x, s.z) / Math.Max(1, td.heightmapResolution - 1) * 0.5f);
            if (radius > 0) cell = Math.Min(cell, Math.Max(radius, 0.05f));
            float end = Math.Min(maxDist, enter + box.size.magnitude + cell);
            // a ray only compares heights; a sphere needs the distance to the surface
            Vector3 org = origin; TerrainData t0 = td; Shape self = this;
            Func<float, bool> inside = t =>
            {
                Vector3 q = o + dir * t;
                if (radius > 0f) return self.Distance(q) - radius <= 0f;
                Vector3 l = q - org;
                return l.x >= 0 && l.z >= 0 && l.x <= s.x && l.z <= s.z && q.y <= org.y + t0.GetInterpolatedHeight(l.x / s.x, l.z / s.z);
            };
            float tPrev = 0f;
            for (float t = Math.Max(0f, enter - cell); t <= end + cell; t += cell)
            {
                float tc = Math.Min(t, maxDist);
                if (inside(tc))
                {
                    float lo = tPrev, hi = tc;
                    for (int i = 0; i < 30; i++) { float m = (lo + hi) * 0.5f; if (inside(m)) hi = m; else lo = m; }
                    dist = hi;
                    Distance(o + dir * hi, out normal, out point);
                    if (radius <= 0f) point = o + dir * hi;
                    return true;
                }
                tPrev = tc;
                if (tc >= maxDist) break;
            }
            return false;
        }

        public bool Overlaps(Shape o)
        {
            // touching is not overlapping: the penetration must exceed Geo.Eps
            if (kind == ShapeKind.Terrain && o.kind == ShapeKind.Terrain) return false;
            if (o.kind == ShapeKind.Terrain) return o.Overlaps(this);
            if (kind == ShapeKind.Terrain)
            {
                if (o.kind == ShapeKind.Round) return SegmentDistance(o.a, o.b) < o.r - Geo.Eps;
                return BoxUnderTerrain(o);
            }
            if (kind == ShapeKind.Box && o.kind == ShapeKind.Box) return Geo.BoxBox(this, o);
            if (kind == ShapeKind.Box) return SegmentDistance(o.a, o.b) < o.r - Geo.Eps;
            if (o.kind == ShapeKind.Box) return o.SegmentDistance(a, b) < r - Geo.Eps;
            return Geo.SegmentSegment(a, b, o.a, o.b) < r + o.r - Geo.Eps;
        }

        // A box touches a heightfield when its lowest point lies below the highest terrain sample under its footprint.
        bool BoxUnderTerrain(Shape box)
        {
            Bounds bb = box.Aabb();
            Vector3 s = td.size;
            float x0 = Math.Max(bb.min.x, origin.x), x1 = Math.Min(bb.max.x, origin.x + s.x);
            float z0 = Math.Max(bb.min.z, origin.z), z1 = Math.Min(bb.max.z, origin.z + s.z);
            if (x0 > x1 || z0 > z1) return false;
            int res = td.heightmapResolution;
            float cx = s.x / (res - 1), cz = s.z / (res - 1);
            float maxH = float.NegativeInfinity;
            Vector3 o = origin; TerrainData t = td;
            Func<float, float, float> h = (x, z) => o.y + t.GetInterpolatedHeight((x - o.x) / s.x, (z - o.z) / s.z);
            maxH = Math.Max(Math.Max(h(x0, z0), h(x1, z0)), Math.Max(h(x0, z1), h(x1, z1)));
            for (int i = (int)Math.Ceiling((x0 - origin.x) / cx); i * cx + origin.x <= x1; i++)
                for (int j = (int)Math.Ceiling((z0 - origin.z) / cz); j * cz + origin.z <= z1; j++)
                    maxH = Math.Max(maxH, origin.y + td.HeightAt(i, j));
            return bb.min.y < maxH - Geo.Eps;
        }
    }

    internal static class Geo
    {
        public const float Eps = 1e-4f; // shapes that only touch do not overlap
        public static bool BoxesTouch(Bounds a, Bounds b)
        {
            Vector3 ca = a.center, ea = a.extents, cb = b.center, eb = b.extents;
            return Math.Abs(ca.x - cb.x) <= ea.x + eb.x && Math.Abs(ca.y - cb.y) <= ea.y + eb.y && Math.Abs(ca.z - cb.z) <= ea.z + eb.z;
        }

        // Quick test of a ray (padded by pad) against an axis-aligned box.
        public static bool RayTouchesBox(Vector3 o, Vector3 d, float maxDist, Bounds b, float pad)
        {
            Vector3 c = b.center, e = b.extents;
            float lo = 0f, hi = maxDist;
            return Slab(o.x, d.x, c.x - e.x - pad, c.x + e.x + pad, ref lo, ref hi)
                && Slab(o.y, d.y, c.y - e.y - pad, c.y + e.y + pad, ref lo, ref hi)
                && Slab(o.z, d.z, c.z - e.z - pad, c.z + e.z + pad, ref lo, ref hi);
        }
        static bool Slab(float o, float d, float min, float max, ref float lo, ref float hi)
        {
            if (Math.Abs(d) < 1e-12f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            if (t1 > lo) lo = t1;
            if (t2 < hi) hi = t2;
            return lo <= hi;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 q)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(q - a, ab) / len2);
        }

        public static float SegmentSegment(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            float lo = 0f, hi = 1f;
            Func<float, float> f = t => { Vector3 p = Vector3.LerpUnclamped(a, b, t); return (p - ClosestOnSegment(c, d, p)).magnitude; };
            if ((b - a).sqrMagnitude > 1e-10f)
                for (int i = 0; i < 40 && hi - lo > 1e-5f; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (f(m1) <= f(m2)) hi = m2; else lo = m1;
                }
            return f((lo + hi) * 0.5f);
        }

        // Separating axis test of two oriented boxes.
        public static bool BoxBox(Shape A, Shape B)
        {
            var a = new[] { A.rot * Vector3.right, A.rot * Vector3.up, A.rot * Vector3.forward };
            var b = new[] { B.rot * Vector3.right, B.rot * Vector3.up, B.rot * Vector3.forward };
            Vector3 t = B.c - A.c;
            Func<Vector3, bool> separated = axis =>
            {
                if (axis.sqrMagnitude < 1e-8f) return false;
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++) { ra += A.e[i] * Math.Abs(Vector3.Dot(a[i], axis)); rb += B.e[i] * Math.Abs(Vector3.Dot(b[i], axis)); }
                return Math.Abs(Vector3.Dot(t, axis)) >= ra + rb - Eps * axis.magnitude;
            };
            for (int i = 0; i < 3; i++) { if (separated(a[i]) || separated(b[i])) return false; }
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) if (separated(Vector3.Cross(a[i], b[j]))) return false;
            return true;
        }
    }
}
