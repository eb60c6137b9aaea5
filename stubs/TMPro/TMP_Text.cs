// Stand-in for TMPro.TMP_Text and TextMeshProUGUI: a UI text holding its string, alignment, sizes and colour gradient; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Setting text to null stores an empty string, so text never reads null; the other properties
    /// only store what they are given.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private float m_fontSizeMax = 72f;
        [SerializeField] private VertexGradient m_fontColorGradient = new VertexGradient(Color.white);

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        public VertexGradient colorGradient
        {
            get { return m_fontColorGradient; }
            set { m_fontColorGradient = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
