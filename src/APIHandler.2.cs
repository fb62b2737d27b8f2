using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using GoogleDriveSync;
using ROSBridgeLib.custom_msgs;
using Endel.NativeWebSocket;
using Newtonsoft.Json;
using Google.GenAI;
using Unity.VisualScripting;
using static PlasticPipe.Server.MonitorStats;

/// <summary>
/// A MonoBehaviour, so Unity creates it on a GameObject and it must not be created with new.
/// </summary>
public class APIHandler : MonoBehaviour
{
}
