using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;
using DG.Tweening;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject in the scene.
/// </summary>
public class DeepgramTranscription : MonoBehaviour
{
}
