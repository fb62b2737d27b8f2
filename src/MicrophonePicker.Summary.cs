using UnityEngine;
using TMPro;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject.
/// </summary>
public partial class MicrophonePicker : MonoBehaviour
{
}
