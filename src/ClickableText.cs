/*
 * Gives a TextMeshPro text pointer feedback: a click logs its current text, entering underlines
 * it, and leaving sets the normal style again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using static ClassInfo;
using System.Net.Http;
using System.Globalization; // optional, helps with number formatting

public class ClickableText : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        // Each event looks up TMP_Text anew, so one must sit on this GameObject.
        Debug.Log("Clicked: " + GetComponent<TMP_Text>().text);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        GetComponent<TMP_Text>().fontStyle = FontStyles.Underline;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GetComponent<TMP_Text>().fontStyle = FontStyles.Normal;
    }
}
