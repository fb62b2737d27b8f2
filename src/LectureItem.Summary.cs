using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using static ClassInfo;

/// <summary>
/// A MonoBehaviour, so each instance belongs to the GameObject it is attached to.
/// </summary>
public partial class LectureItem : MonoBehaviour
{
}
