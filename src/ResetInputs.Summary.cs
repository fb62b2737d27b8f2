using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A MonoBehaviour, so Unity creates it when it is attached to a GameObject, never through new.
/// </summary>
public partial class ResetInputs : MonoBehaviour
{
}
