/*
 * Keeps a dropdown of the system's microphones, and the chosen device, in step with PlayerPrefs
 * and APIHandler.selectedMicrophone. Start fills the list and restores the saved choice. From 2
 * seconds on it checks every 2 seconds whether the device list changed and rebuilds it when it
 * did. User picks go through OnDropdownChanged, which saves and publishes the new name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public partial class MicrophonePicker : MonoBehaviour
{
    public Dropdown microphoneDropdown;
    private List<string> availableMicrophones = new List<string>();
    private string selectedMicKey = "SelectedMic";

    private string currentMic = "";

    void Start()
    {
        RefreshMicrophones();
        microphoneDropdown.onValueChanged.AddListener(OnDropdownChanged);

        // The method is looked up by this string, so renaming CheckForMicrophoneChange stops the
        // checks without a compile error.
        InvokeRepeating("CheckForMicrophoneChange", 2f, 2f);
    }

    void RefreshMicrophones()
    {
        availableMicrophones.Clear();
        microphoneDropdown.ClearOptions();

        foreach (string device in Microphone.devices)
        {
            availableMicrophones.Add(device);
        }

        microphoneDropdown.AddOptions(availableMicrophones);
        LoadLastSelection();
    }

    void LoadLastSelection()
    {
        string savedMic = PlayerPrefs.GetString(selectedMicKey, "");
        int savedIndex = availableMicrophones.IndexOf(savedMic);

        // If the saved device is gone, the first device is used. With no devices at all,
        // currentMic keeps its previous value, which starts as "".
        if (savedIndex < 0 && availableMicrophones.Count > 0)
        {
            currentMic = availableMicrophones[0];
            microphoneDropdown.value = 0;
        }
        else if (savedIndex >= 0)
        {
            currentMic = savedMic;
            microphoneDropdown.value = savedIndex;
        }

        APIHandler.instance.selectedMicrophone = currentMic;

        microphoneDropdown.RefreshShownValue();
        // Saving here replaces a stale saved name with the fallback device.
        PlayerPrefs.SetString(selectedMicKey, currentMic);
        PlayerPrefs.Save();
    }

    public void OnDropdownChanged(int index)
    {
        // Ignores indexes outside the list, such as -1 or any index when no microphones are
        // present.
        if (index >= 0 && index < availableMicrophones.Count)
        {
            currentMic = availableMicrophones[index];
            PlayerPrefs.SetString(selectedMicKey, currentMic);
            PlayerPrefs.Save();
            Debug.Log("Microphone changed to: " + currentMic);
            APIHandler.instance.selectedMicrophone = currentMic;
        }
    }

    void CheckForMicrophoneChange()
    {
        // SequenceEqual compares order as well, so a reordered device list also triggers a
        // rebuild, not just an added or removed device.
        if (!Microphone.devices.SequenceEqual(availableMicrophones))
        {
            RefreshMicrophones();
        }
    }

    public string GetSelectedMicrophone()
    {
        return currentMic;
    }
}
