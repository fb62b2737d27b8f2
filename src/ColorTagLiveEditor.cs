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
}
