// Stand-in for UnityEngine.Texture, Texture2D and Sprite (the engine is not available here): pixels are kept on the CPU side and EncodeToPNG writes a real PNG; nothing is uploaded or drawn, so ReadPixels can only see the screen camera's background colour.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        protected int w, h;
        /// <summary>
        /// Setting width or height here changes only the stored size and leaves the pixel array as
        /// it was. The engine's Texture2D does not allow setting them.
        /// </summary>
        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored: no mip levels are kept, whereas the engine builds them when the
        /// texture is applied.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(Color.clear);
        }

        // 8-bit formats keep 8 bits per channel; RGB24 has no alpha.
        Color Store(Color c)
        {
            c = new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
            if (format == TextureFormat.RGB24) c.a = 1f;
            return c;
        }
        static float Q(float v) { return (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f; }
        int Wrap(int v, int size) { return wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, size - 1) : ((v % size) + size) % size; }

        public Color GetPixel(int x, int y) { return pixels[Wrap(y, h) * w + Wrap(x, w)]; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = Store(color);
        }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data in the texture");
            for (int i = 0; i < colors.Length; i++) pixels[i] = Store(colors[i]);
        }
        /// <summary>
        /// Apply does nothing here, while the engine uploads the changed pixels to the GPU.
        /// GetPixel, GetPixels and EncodeToPNG here see SetPixel changes before any Apply.
        /// </summary>
        public void Apply() { }

        // Reads from the screen: nothing is rendered, so the region holds the background colour of the camera
        // that draws to the screen (the enabled camera with the highest depth), or black without a camera.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Camera cam = Camera.ScreenCamera();
            Color fill = cam != null ? cam.backgroundColor : Color.black;
            int sw = Mathf.RoundToInt(source.width), sh = Mathf.RoundToInt(source.height);
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            if (sx < 0 || sy < 0 || sx + sw > Screen.width || sy + sh > Screen.height)
                Debug.LogError("Trying to read pixel out of bounds");
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                {
                    bool onScreen = sx + x >= 0 && sy + y >= 0 && sx + x < Screen.width && sy + y < Screen.height;
                    if (onScreen) SetPixel(destX + x, destY + y, fill);
                }
        }

        public byte[] EncodeToPNG() { return Png.Encode(pixels, w, h, format != TextureFormat.RGB24); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
        // Local bounds of the sprite quad, in units.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    static class Crc32
    {
        static readonly uint[] table = MakeTable();
        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        internal static uint Compute(byte[] data, int offset, int count)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }

    static class Png
    {
        internal static byte[] Encode(Color[] pixels, int w, int h, bool alpha)
        {
            int bpp = alpha ? 4 : 3;
            var raw = new byte[(w * bpp + 1) * h];
            int o = 0;
            for (int y = h - 1; y >= 0; y--) // PNG rows go top to bottom, texture rows bottom to top
            {
                raw[o++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw[o++] = B(c.r); raw[o++] = B(c.g); raw[o++] = B(c.b);
                    if (alpha) raw[o++] = B(c.a);
                }
            }
            byte[] z;
            using (var ms = new MemoryStream())
            {
                using (var zs = new ZLibStream(ms, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
                z = ms.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var ihdr = new byte[13];
                Be(ihdr, 0, (uint)w); Be(ihdr, 4, (uint)h);
                ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2); // bit depth 8, truecolour (+alpha)
                Chunk(png, "IHDR", ihdr);
                Chunk(png, "IDAT", z);
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }
        static byte B(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }
        static void Be(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; Be(len, 0, (uint)data.Length); s.Write(len, 0, 4);
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            var crc = new byte[4]; Be(crc, 0, Crc32.Compute(body, 0, body.Length)); s.Write(crc, 0, 4);
        }
    }
}
