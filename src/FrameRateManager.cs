using UnityEngine;

public class FrameRateManager : MonoBehaviour
{
    public float TargetFrameRate = 60;

    void Awake()
    {
        // Unity ignores targetFrameRate while vSync is on, so disable it first.
        QualitySettings.vSyncCount = 0;
        // The cast truncates, so 59.9 becomes 59.
        Application.targetFrameRate = (int)TargetFrameRate;
    }
}
