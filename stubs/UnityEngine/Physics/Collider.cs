// Stand-in for the engine's colliders (the engine is not available here): boxes are oriented boxes, spheres are
// spheres, a MeshCollider is the oriented box of its mesh's bounds; only active, enabled scene colliders take part.
namespace UnityEngine
{
    /// <summary>
    /// Caches each collider's world shape and bounding box, rebuilding them through the subclass's
    /// BuildShape only when position, rotation, lossy scale or the subclass's Key tuple changes;
    /// terrain colliders rebuild on every call. Every new collider registers itself with
    /// PhysicsWorld.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Collider() { PhysicsWorld.Add(this); }

        internal bool Live { get { return !destroyed && go != null && !go.destroyed && enabled && go.activeInHierarchy; } }

        // The world shape is kept until the pose or the collider's own sizes change.
        internal virtual bool BuildShape(out Shape s) { s = default(Shape); return false; }
        internal virtual (Vector3, Vector3, float) Key() { return default((Vector3, Vector3, float)); }
        bool kValid, kHas;
        Vector3 kPos, kScale;
        Quaternion kRot;
        (Vector3, Vector3, float) kKey;
        Shape kShape;
        Bounds kBox;
        internal bool GetShape(out Shape s) { Bounds b; return GetShape(out s, out b); }
        internal bool GetShape(out Shape s, out Bounds box)
        {
            Transform t = transform;
            Vector3 p = t.position, sc = t.lossyScale; Quaternion r = t.rotation;
            var key = Key();
            if (!kValid || !p.Equals(kPos) || !r.Equals(kRot) || !sc.Equals(kScale) || !key.Equals(kKey) || this is TerrainCollider)
            {
                kHas = BuildShape(out kShape);
                kBox = kHas ? kShape.Aabb() : new Bounds(p, Vector3.zero);
                kPos = p; kRot = r; kScale = sc; kKey = key; kValid = true;
            }
            s = kShape; box = kBox;
            return kHas;
        }

        public Rigidbody attachedRigidbody { get { return go == null ? null : go.GetComponentInParent<Rigidbody>(); } }

        public Bounds bounds { get { Shape s; Bounds b; GetShape(out s, out b); return b; } }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Shape s; Vector3 n, p;
            if (!GetShape(out s)) return position;
            return s.Distance(position, out n, out p) <= 0f ? position : p;
        }

        internal static Vector3 AbsScale(Transform t) { Vector3 s = t.lossyScale; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override (Vector3, Vector3, float) Key() { return (center, size, 0f); }
        internal override bool BuildShape(out Shape s)
        {
            s = Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size * 0.5f, AbsScale(transform)));
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override (Vector3, Vector3, float) Key() { return (center, Vector3.zero, radius); }
        internal override bool BuildShape(out Shape s)
        {
            Vector3 sc = AbsScale(transform);
            Vector3 c = transform.TransformPoint(center);
            s = Shape.Round(c, c, radius * Mathf.Max(sc.x, Mathf.Max(sc.y, sc.z)));
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        bool meshSet;
        public bool convex;
        internal override (Vector3, Vector3, float) Key() { Mesh m = sharedMesh; return m == null ? default((Vector3, Vector3, float)) : (m.bounds.center, m.bounds.extents, m.GetInstanceID()); }
        // As in the engine, a collider added beside a MeshFilter takes that filter's mesh.
        public Mesh sharedMesh
        {
            get { if (!meshSet && go != null) { var mf = GetComponent<MeshFilter>(); if (mf != null) return mf.sharedMesh; } return mesh; }
            set { mesh = value; meshSet = true; }
        }
        internal override bool BuildShape(out Shape s)
        {
            Mesh m = sharedMesh;
            s = default(Shape);
            if (m == null) return false;
            Bounds b = m.bounds;
            s = Shape.Box(transform.TransformPoint(b.center), transform.rotation, Vector3.Scale(b.extents, AbsScale(transform)));
            return true;
        }
    }
}
