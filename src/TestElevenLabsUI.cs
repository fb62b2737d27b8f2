using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject.
/// </summary>
public class TestElevenLabsUI : MonoBehaviour
{
}
