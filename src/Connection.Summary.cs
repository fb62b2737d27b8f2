using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static UpdateJson;
using UnityEngine.UI;
using static Connection;

using TMPro;

/// <summary>
/// A MonoBehaviour, so Unity creates it when attached to a GameObject. Other files import its
/// static members, so renaming them breaks those files.
/// </summary>
public partial class Connection : MonoBehaviour
{
}
