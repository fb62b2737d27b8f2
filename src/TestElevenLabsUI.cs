using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject.
/// </summary>
public class TestElevenLabsUI : MonoBehaviour
{
    public static TestElevenLabsUI instance;
    /// <summary>
    /// The transcript's content, which grows with its lines.
    /// </summary>
    public RectTransform content;

    void Awake()
    {
        instance = this;
    }

    public void ResizeScreen()
    {
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(content);
    }
}
