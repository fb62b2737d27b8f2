using UnityEngine;
using System;
using System.Collections;
using System.Text;
using NativeWebSocket;
using System.Threading.Tasks;

public partial class DeepgramTranscription : MonoBehaviour
{
    private WebSocket ws;
    private string deepgramAPIKey = "YOUR_DEEPGRAM_API_KEY";  // Replace with your Deepgram API key
    private string deepgramEndpoint = Service.deepgramUri + "v1/listen?access_token=";  // WebSocket URL for streaming
    private AudioSource audioSource;
    private bool isRecording = false;

    private const int SAMPLE_RATE = 16000;  // Typical sample rate for speech
    private const int CHUNK_SIZE = 4096;    // Size of audio chunks to send

    private async void Start()
    {
        deepgramEndpoint = deepgramEndpoint + deepgramAPIKey;
        Debug.Log("url"+ deepgramEndpoint.Substring(0, deepgramEndpoint.Length - deepgramAPIKey.Length));


        // Initialize WebSocket connection
        ws = new WebSocket(deepgramEndpoint);

        ws.OnOpen += () =>
        {
            Debug.Log("WebSocket connection opened.");
            SendStartTranscriptionRequest();
        };

        ws.OnError += (e) =>
        {
            Debug.LogError("Error: " + e);
        };

        ws.OnClose += (e) =>
        {
            Debug.Log("WebSocket connection closed.");
        };

        ws.OnMessage += (bytes) =>
        {
            string message = System.Text.Encoding.UTF8.GetString(bytes);
            Debug.Log("Transcription result: " + message);
        };

        await ConnectWebSocket();

        // Get the AudioSource component to capture microphone audio
        audioSource = GetComponent<AudioSource>();
    }

    private async Task ConnectWebSocket()
    {
        try
        {
            await ws.Connect();
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to connect: " + ex.Message);
        }
    }

    // Start recording and sending audio data
    public void StartRecording()
    {
        if (!isRecording)
        {
            isRecording = true;
            StartCoroutine(StreamAudioToDeepgram());
        }
    }

    // Stop recording and cease audio transmission
    public void StopRecording()
    {
        if (isRecording)
        {
            isRecording = false;
        }
    }

    // Coroutine to capture microphone input and send it to Deepgram in real time
    private IEnumerator StreamAudioToDeepgram()
    {
        string microphone = Microphone.devices[0]; // Assuming device 0 is the default microphone
        AudioClip clip = Microphone.Start(microphone, true, 1, SAMPLE_RATE);  // 1 second of audio buffer
        int readPosition = 0;  // Where the next chunk starts in the looping clip

        while (isRecording)
        {
            // Wait until the microphone has recorded a whole chunk past the last one sent
            if ((Microphone.GetPosition(microphone) - readPosition + clip.samples) % clip.samples < CHUNK_SIZE)
            {
                yield return null;
                continue;
            }

            // Read chunks of audio data from the microphone
            float[] audioData = new float[CHUNK_SIZE];
            clip.GetData(audioData, readPosition);  // The chunk after the last one sent; the read wraps around the clip
            readPosition = (readPosition + CHUNK_SIZE) % clip.samples;

            // Convert audio data from float[] to byte[] for sending
            byte[] audioBytes = ConvertAudioToByteArray(audioData);

            // Send the chunk to Deepgram via WebSocket
            if (ws.State == WebSocketState.Open)
            {
                ws.Send(audioBytes);
            }

            yield return new WaitForSeconds(0.1f);  // Wait for the next chunk of data
        }
        Microphone.End(microphone);
    }

    // Convert the float[] audio data to byte[] format (16-bit little-endian PCM, as linear16 declares)
    private byte[] ConvertAudioToByteArray(float[] audioData)
    {
        byte[] audioBytes = new byte[audioData.Length * 2];  // 2 bytes per sample (16-bit PCM)
        for (int i = 0; i < audioData.Length; i++)
        {
            short sample = (short)(Math.Clamp(audioData[i], -1f, 1f) * short.MaxValue);
            audioBytes[2 * i] = (byte)sample;
            audioBytes[2 * i + 1] = (byte)(sample >> 8);
        }
        return audioBytes;
    }

    // Send a WebSocket request to Deepgram to start transcription
    private void SendStartTranscriptionRequest()
    {
        if (ws.State == WebSocketState.Open)
        {
            string startRequest = "{ \"language\": \"en-US\", \"encoding\": \"linear16\", \"sample_rate\": " + SAMPLE_RATE + " }";
            ws.SendText(startRequest);
        }
    }

    // Gracefully close the WebSocket connection when the application quits
    private async void OnApplicationQuit()
    {
        if (ws != null && ws.State == WebSocketState.Open)
        {
            await ws.Close();
        }
    }

    // Dispatch queued WebSocket messages
    void Update()
    {
        if (ws != null && ws.State == WebSocketState.Open)
        {
            ws.DispatchMessageQueue();
        }
    }
}
