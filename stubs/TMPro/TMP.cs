// Stands in for TextMesh Pro: TMP_Text (instantiable here), TMP_InputField, TextAlignmentOptions. State only.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

    /// <summary>
    /// TMP_Text is abstract in TextMesh Pro; here it can be instantiated.
    /// </summary>
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
