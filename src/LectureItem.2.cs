using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Newtonsoft.Json;
using ROSBridgeLib.std_msgs;
using SmartPasswordUI;
using UnityEngine.SceneManagement;
using static ClassInfo;

/// <summary>
/// A MonoBehaviour, so each instance belongs to the GameObject it is attached to.
/// </summary>
public class LectureItem : MonoBehaviour
{
}
