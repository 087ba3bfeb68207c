// Stand-in for the engine's Terrain, TerrainData and TerrainCollider (the engine is not available here): a real
// heightmap (normalized heights, bilinear sampling) that the collider uses as a heightfield; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        int resolution = 33;
        float[,] heights = new float[33, 33]; // [z, x], 0..1
        public Vector3 size = new Vector3(1000f, 600f, 1000f);

        // Rounded up to 2^n + 1 (33..4097) as in the engine; the heights are reset.
        public int heightmapResolution
        {
            get { return resolution; }
            set
            {
                int n = 32;
                while (n + 1 < value && n < 4096) n *= 2;
                resolution = n + 1;
                heights = new float[resolution, resolution];
            }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
            return r;
        }
        public void SetHeights(int xBase, int yBase, float[,] h)
        {
            for (int y = 0; y < h.GetLength(0); y++)
                for (int x = 0; x < h.GetLength(1); x++)
                    if (yBase + y < resolution && xBase + x < resolution) heights[yBase + y, xBase + x] = Mathf.Clamp01(h[y, x]);
        }

        // Height in world units (relative to the terrain) at normalized coordinates.
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (resolution - 1), fz = Mathf.Clamp01(y) * (resolution - 1);
            int x0 = Math.Min((int)fx, resolution - 2), z0 = Math.Min((int)fz, resolution - 2);
            float tx = fx - x0, tz = fz - z0;
            float h0 = heights[z0, x0] + (heights[z0, x0 + 1] - heights[z0, x0]) * tx;
            float h1 = heights[z0 + 1, x0] + (heights[z0 + 1, x0 + 1] - heights[z0 + 1, x0]) * tx;
            return (h0 + (h1 - h0) * tz) * size.y;
        }

        internal float HeightAt(int x, int z) { return heights[Math.Min(z, resolution - 1), Math.Min(x, resolution - 1)] * size.y; }

        internal Vector3 InterpolatedNormal(float x, float y)
        {
            float dx = 1f / (resolution - 1), dz = dx;
            float sx = (GetInterpolatedHeight(x + dx, y) - GetInterpolatedHeight(x - dx, y)) / (2 * dx * size.x);
            float sz = (GetInterpolatedHeight(x, y + dz) - GetInterpolatedHeight(x, y - dz)) / (2 * dz * size.z);
            return new Vector3(-sx, 1f, -sz).normalized;
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData;

        // Height of the surface under a world position, relative to the terrain's own position.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 l = worldPosition - transform.position, s = terrainData.size;
            return terrainData.GetInterpolatedHeight(l.x / s.x, l.z / s.z);
        }
    }

    public sealed class TerrainCollider : Collider
    {
        public TerrainData terrainData;
        internal override bool BuildShape(out Shape s)
        {
            s = new Shape { kind = ShapeKind.Terrain, td = terrainData, origin = transform.position };
            return terrainData != null;
        }
    }
}
