using UnityEngine;
using System.Linq;
using System.Threading;
using System.Threading.Tasks; // Make sure this is included
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;

/// <summary>
/// A MonoBehaviour, so its instance exists only while it is attached to a GameObject.
/// </summary>
public class AzureSpeechToText : MonoBehaviour
{
    public string finalDescreption;

    private SpeechRecognizer recognizer;
    private SynchronizationContext mainThread;

    void Awake()
    {
        mainThread = SynchronizationContext.Current;
    }

    /// <summary>
    /// Fills the class dropdown with the signed-in teacher's classes.
    /// </summary>
    public void SetData()
    {
        APIHandler.instance.className.ClearOptions();
        APIHandler.instance.className.AddOptions(APIHandler.instance.loginResponse.user.school_data.classes.Select(c => c.name).ToList());
    }

    ClassInfo SelectedClass()
    {
        return APIHandler.instance.loginResponse.user.school_data.classes[APIHandler.instance.className.value];
    }

    public void OnClickStartLecture()
    {
        ClassInfo selected = SelectedClass();
        string jsonData = JsonUtility.ToJson(new MessageDataSave(selected.name, selected.id, APIHandler.instance.loginResponse.user.id, ""));
        APIHandler.instance.StartCoroutine(APIHandler.instance.StartLecture(jsonData, this));
    }

    /// <summary>
    /// Called by APIHandler once the backend has started the lecture.
    /// </summary>
    public async void CallRecordingafterSuccess()
    {
        APIHandler.instance.StartButton.SetActive(false);
        APIHandler.instance.stopButton.SetActive(true);

        SpeechConfig config = SpeechConfig.FromSubscription("YOUR_AZURE_SPEECH_KEY", "westeurope");
        config.SpeechRecognitionLanguage = "da-DK";
        recognizer = new SpeechRecognizer(config, AudioConfig.FromMicrophoneInput(APIHandler.instance.selectedMicrophone));
        // Recognition events come on the SDK's own thread; the phrase is handled on Unity's.
        recognizer.Recognized += (sender, e) =>
        {
            if (e.Result.Reason == ResultReason.RecognizedSpeech)
            {
                mainThread.Post(_ => OnPhrase(e.Result.Text), null);
            }
        };
        await recognizer.StartContinuousRecognitionAsync();
        Debug.Log("Recording on " + APIHandler.instance.selectedMicrophone);
    }

    /// <summary>
    /// The coroutines run on APIHandler, which stays active while this screen is hidden behind the lecture screen.
    /// </summary>
    void OnPhrase(string text)
    {
        finalDescreption += text + " ";
        APIHandler.instance.StartCoroutine(APIHandler.instance.SendMessageToServer(text));
    }

    public async void OnClickStopLecture()
    {
        APIHandler.instance.stopButton.SetActive(false);
        APIHandler.instance.StartButton.SetActive(true);
        if (recognizer != null)
        {
            await recognizer.StopContinuousRecognitionAsync();
            recognizer.Dispose();
            recognizer = null;
        }
        ClassInfo selected = SelectedClass();
        APIHandler.instance.StartCoroutine(APIHandler.instance.SaveToServer(selected.id, selected.name, finalDescreption));
    }
}
