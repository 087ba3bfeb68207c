// Stand-in for TextMeshPro (the engine is not available here): the text and color of a 3D text are kept;
// nothing is meshed or drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
    }

    public class TextMeshPro : TMP_Text { }
}
