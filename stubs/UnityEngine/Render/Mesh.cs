// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance (the engine is not available here): mesh data is kept in arrays with real bounds, normals and mesh combining; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        Bounds box;
        internal int ownerFilter; // instance id of the MeshFilter that made this copy (MeshFilter.mesh)

        public Mesh() { name = ""; }
        internal Mesh(Mesh m)
        {
            name = m.name;
            verts = (Vector3[])m.verts.Clone(); norms = (Vector3[])m.norms.Clone(); uvs = (Vector2[])m.uvs.Clone(); cols = (Color[])m.cols.Clone();
            subs = new List<int[]>();
            foreach (var s in m.subs) subs.Add((int[])s.Clone());
            box = m.box;
        }

        // The arrays are copies both ways, as the engine's are.
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
        /// <summary>
        /// These setters, and the vertices setter above, store arrays of any length. The engine
        /// logs an error and ignores a normals, uv or colors array whose length differs from
        /// vertexCount. It does the same for a vertices array with fewer vertices than the
        /// triangles reference.
        /// </summary>
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
        public int vertexCount { get { return verts.Length; } }
        public Bounds bounds { get { return box; } set { box = value; } }

        public int subMeshCount
        {
            get { return subs.Count; }
            set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
        }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subs) all.AddRange(s); return all.ToArray(); }
            set { subs = new List<int[]> { Checked(value) }; RecalculateBounds(); }
        }
        public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= subs.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            subs[submesh] = Checked(triangles);
            RecalculateBounds();
        }
        int[] Checked(int[] t)
        {
            foreach (int i in t) if (i < 0 || i >= verts.Length) throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
            return (int[])t.Clone();
        }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0];
            subs = new List<int[]> { new int[0] };
            box = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            box = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        // Merges the instances into one submesh (the default, mergeSubMeshes = true), vertices moved by their matrices.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>(); var nm = new List<Vector3>(); var u = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                Mesh m = ci.mesh;
                int baseIndex = v.Count;
                Matrix4x4 normalMatrix = ci.transform.inverse.transpose;
                for (int i = 0; i < m.verts.Length; i++)
                {
                    v.Add(ci.transform.MultiplyPoint3x4(m.verts[i]));
                    nm.Add(i < m.norms.Length ? normalMatrix.MultiplyVector(m.norms[i]).normalized : Vector3.zero);
                    u.Add(i < m.uvs.Length ? m.uvs[i] : Vector2.zero);
                    c.Add(i < m.cols.Length ? m.cols[i] : Color.white);
                }
                foreach (int i in m.subs[ci.subMeshIndex]) t.Add(i + baseIndex);
            }
            verts = v.ToArray(); norms = nm.ToArray(); uvs = u.ToArray(); cols = c.ToArray();
            subs = new List<int[]> { t.ToArray() };
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        // Reading .mesh gives this filter its own copy of a shared mesh, once, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); shared.ownerFilter = GetInstanceID(); }
                else if (shared.ownerFilter != GetInstanceID())
                {
                    shared = new Mesh(shared) { name = shared.name + " Instance" };
                    shared.ownerFilter = GetInstanceID();
                }
                return shared;
            }
            set { shared = value; if (value != null) value.ownerFilter = GetInstanceID(); }
        }
    }
}
