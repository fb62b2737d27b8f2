using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using static ClassInfo;
using System.Net.Http;
using AOT;
using System.Globalization; // optional, helps with number formatting

/// <summary>
/// Click, enter and exit pointer events reach it only with an EventSystem in the scene and a
/// raycastable target.
/// </summary>
public class ClickableText : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
}
