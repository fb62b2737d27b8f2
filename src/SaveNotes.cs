using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using static ClassInfo;
using Newtonsoft.Json;
using System.Security.Policy;
using TMPro;
using static Connection;

#if UNITY_IOS && !UNITY_EDITOR
using System.Net.Sockets;
#endif

#if UNITY_STANDALONE_OSX && !UNITY_EDITOR
#endif

// -----------------------------------------
// MAIN SAVENOTES CLASS
// -----------------------------------------
public class SaveNotes : MonoBehaviour
{
}
