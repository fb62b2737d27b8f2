using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using static ClassInfo;
using Newtonsoft.Json;

/// <summary>
/// A MonoBehaviour, so Unity creates it on a GameObject and it must not be created with new.
/// </summary>
public partial class GetLectures : MonoBehaviour
{
}
