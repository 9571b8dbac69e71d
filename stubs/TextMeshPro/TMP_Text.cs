// Stand-in for TextMeshPro (TMPro): text components that hold their text, colour and alpha; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public void SetText(string sourceText) => text = sourceText;

        public TextRenderFlags renderMode = TextRenderFlags.Render;

        /// <summary>The alpha of the text colour.</summary>
        public float alpha
        {
            get => color.a;
            set { Color c = color; c.a = value; color = c; }
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the world (not on a canvas).</summary>
    public class TextMeshPro : TMP_Text { }
}
