using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The class name differs from the file name, so Unity cannot add it from this script asset.
/// </summary>
public partial class TabNavigation : MonoBehaviour
{
}
