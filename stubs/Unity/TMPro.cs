// Plain stand-in of the Unity engine's TextMesh Pro UI parts.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Two styles only, not flags; TextMesh Pro's Underline is 4.
    /// </summary>
    public enum FontStyles { Normal, Underline }

    public abstract class TMP_Text : TextGraphic
    {
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] FontStyles m_fontStyle;

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : InputFieldBase<TMP_Text> { }

    public class TMP_Dropdown : DropdownBase<TMP_Text> { }
}
