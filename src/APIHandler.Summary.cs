using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Google.GenAI;

/// <summary>
/// A MonoBehaviour, so Unity creates it on a GameObject and it must not be created with new.
/// </summary>
public partial class APIHandler : MonoBehaviour
{
}
