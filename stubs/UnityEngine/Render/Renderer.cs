// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer and LineRenderer (the engine is not available here): they keep their materials (per-renderer copies on .material/.materials, as the engine makes them), their state and a real world bounding box; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool on = true;
        public bool enabled { get { return on; } set { on = value; } }

        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        // Reading .materials gives this renderer its own copies of the shared materials, once.
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) mats[i] = Own(mats[i]); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; }
        }
        public Material material
        {
            get { if (mats.Length == 0) return null; mats[0] = Own(mats[0]); return mats[0]; }
            set { sharedMaterial = value; }
        }
        Material Own(Material m)
        {
            if (m == null || m.ownerRenderer == GetInstanceID()) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            copy.ownerRenderer = GetInstanceID();
            return copy;
        }

        public Bounds bounds { get { return WorldBounds(); } }
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        // Axis-aligned box around a local box transformed by the object's matrix.
        internal static Bounds Transformed(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            Vector3 ext = Vector3.zero;
            for (int i = 0; i < 3; i++)
                ext[i] = Math.Abs(m[i, 0]) * e.x + Math.Abs(m[i, 1]) * e.y + Math.Abs(m[i, 2]) * e.z;
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            var mf = GetComponent<MeshFilter>();
            Mesh m = mf != null ? mf.sharedMesh : null;
            return m == null ? base.WorldBounds() : Transformed(m.bounds, transform.localToWorldMatrix);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        internal override Bounds WorldBounds()
        {
            return sprite == null ? base.WorldBounds() : Transformed(sprite.bounds, transform.localToWorldMatrix);
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        AnimationCurve width = new AnimationCurve(new Keyframe(0f, 1f));
        Gradient gradient = new Gradient();
        public float widthMultiplier = 1f;
        public bool useWorldSpace = true;

        public int positionCount
        {
            get { return points.Length; }
            set { var n = new Vector3[Math.Max(0, value)]; Array.Copy(points, n, Math.Min(points.Length, n.Length)); points = n; }
        }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, points, Math.Min(positions.Length, points.Length)); }

        // Both return copies, as the engine does; assign them back to change the line.
        public AnimationCurve widthCurve { get { return new AnimationCurve(width.keys); } set { width = new AnimationCurve(value.keys); } }
        public Gradient colorGradient
        {
            get { var g = new Gradient { mode = gradient.mode }; g.SetKeys(gradient.colorKeys, gradient.alphaKeys); return g; }
            set { gradient = new Gradient { mode = value.mode }; gradient.SetKeys(value.colorKeys, value.alphaKeys); }
        }

        internal override Bounds WorldBounds()
        {
            if (points.Length == 0) return base.WorldBounds();
            Bounds b = new Bounds(World(points[0]), Vector3.zero);
            foreach (var p in points) b.Encapsulate(World(p));
            float w = 0f;
            foreach (var k in width.keys) w = Math.Max(w, k.value);
            b.Expand(w * widthMultiplier);
            return b;
        }
        Vector3 World(Vector3 p) { return useWorldSpace ? p : transform.TransformPoint(p); }
    }
}
