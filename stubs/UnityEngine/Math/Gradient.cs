// Stand-in for UnityEngine's Gradient, GradientColorKey, GradientAlphaKey and GradientMode (the engine is not available here): real math, only the members the game calls.
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys;
        GradientAlphaKey[] m_AlphaKeys;
        public GradientMode mode = GradientMode.Blend;

        public Gradient()
        {
            m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// Unity allows at most eight color keys and eight alpha keys on a gradient; this stub,
        /// through SetKeys or either key property, stores and sorts arrays of any length.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Index of the key at or after t and the blend weight from the key before it.
        int Segment(int n, Func<int, float> timeOf, float t, out float w)
        {
            w = 0f;
            if (t <= timeOf(0)) return 0;
            if (t >= timeOf(n - 1)) return n - 1;
            int i = 1;
            while (i < n - 1 && t > timeOf(i)) i++;
            float t0 = timeOf(i - 1), t1 = timeOf(i);
            w = t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
            return i;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            float w;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time, out w);
                Color rgb = m_ColorKeys[i].color;
                if (mode == GradientMode.Blend && w > 0f && i > 0) rgb = Color.LerpUnclamped(m_ColorKeys[i - 1].color, rgb, w);
                c.r = rgb.r; c.g = rgb.g; c.b = rgb.b;
            }
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_AlphaKeys[k].time, time, out w);
                float a = m_AlphaKeys[i].alpha;
                if (mode == GradientMode.Blend && w > 0f && i > 0) a = m_AlphaKeys[i - 1].alpha + (a - m_AlphaKeys[i - 1].alpha) * w;
                c.a = a;
            }
            return c;
        }
    }
}
