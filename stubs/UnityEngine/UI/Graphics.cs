// Stand-in for the uGUI graphics (the engine is not available here): Canvas, Text, Image and RawImage keep
// their values (text, color, sprite, uvRect ...); nothing is laid out or drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize = 14;
        public FontStyle fontStyle = FontStyle.Normal;
        public float lineSpacing = 1f;

        // Estimate only (no font metrics here): lines wrapped at the rect width with characters half
        // the font size wide, each line 1.15 font sizes high.
        public float preferredHeight
        {
            get
            {
                var rt = rectTransform;
                float width = rt != null ? rt.rect.width : 0f;
                int perLine = width > 0 ? Math.Max(1, (int)(width / (fontSize * 0.5f))) : int.MaxValue;
                int lines = 0;
                foreach (var para in m_Text.Split('\n')) lines += Math.Max(1, (para.Length + perLine - 1) / perLine);
                return lines * fontSize * 1.15f * lineSpacing;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }
}
