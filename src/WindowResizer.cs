/*
 * Puts the app in exclusive full screen at the main display's native size on Awake, and applies
 * the same mode and size again on quit.
 */
using UnityEngine;

public class WindowResizer : MonoBehaviour
{
    private int originalWidth;
    private int originalHeight;

    void Awake()
    {
        originalWidth = Display.main. systemWidth;
        originalHeight = Display.main.systemHeight;
        
        Screen.SetResolution(originalWidth, originalHeight, FullScreenMode.ExclusiveFullScreen);
    }

    void OnApplicationQuit()
    {
        Screen.SetResolution(originalWidth,originalHeight, FullScreenMode.ExclusiveFullScreen);
    }
}
