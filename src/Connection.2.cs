using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ROSBridgeLib;
using ROSBridgeLib.custom_msgs;
using static UpdateJson;
using Endel.NativeWebSocket;
using ROSBridgeLib.std_msgs;
using UnityEngine.UI;
using static Connection;
using SmartPasswordUI;

using TMPro;
using static UnityEngine.Rendering.VirtualTexturing.Debugging;
using DG.Tweening;
using MessageData;

/// <summary>
/// A MonoBehaviour, so Unity creates it when attached to a GameObject. Other files import its
/// static members, so renaming them breaks those files.
/// </summary>
public class Connection : MonoBehaviour
{
}
