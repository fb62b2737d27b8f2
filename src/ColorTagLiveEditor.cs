using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Select, deselect and pointer-down events come through the EventSystem; the required
/// TMP_InputField is added automatically.
/// </summary>
[RequireComponent(typeof(TMP_InputField))]
public class ColorTagLiveEditor : MonoBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// The sentence colours, taken in turn, as on the lecture items.
    /// </summary>
    public Color[] colors;

    public void OnPointerDown(PointerEventData eventData)
    {
        MakeEditable();
    }

    public void OnSelect(BaseEventData eventData)
    {
        MakeEditable();
    }

    /// <summary>
    /// The tags come off while the text is edited, so they can't be typed into.
    /// </summary>
    void MakeEditable()
    {
        TMP_InputField field = GetComponent<TMP_InputField>();
        field.interactable = true;
        field.text = Regex.Replace(field.text, "<color=.*?>|</color>", "");
    }

    public void OnDeselect(BaseEventData eventData)
    {
        TMP_InputField field = GetComponent<TMP_InputField>();
        string coloredText = "";
        int colorIndex = 0;
        foreach (string sentence in Regex.Replace(field.text, @"<color=.*?>|</color>|\r|\n", "").Split('.'))
        {
            if (string.IsNullOrWhiteSpace(sentence)) continue;
            coloredText += $"<color=#{ColorUtility.ToHtmlStringRGB(colors[colorIndex++ % colors.Length])}>{sentence.Trim()}.</color>\n";
        }
        field.text = coloredText;
    }
}
