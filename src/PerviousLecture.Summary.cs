using Newtonsoft.Json;
using static ClassInfo;
using UnityEngine;

/// <summary>
/// The class name differs from the file name, so Unity cannot add it from this script asset.
/// </summary>
public partial class PerviousLecture : MonoBehaviour
{
}
