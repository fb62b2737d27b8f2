using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject in the scene.
/// </summary>
public partial class DeepgramTranscription : MonoBehaviour
{
}
