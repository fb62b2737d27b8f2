// Plain stand-in of the Microsoft.CognitiveServices.Speech SDK (not on NuGet): the members that
// AzureSpeechToText calls. No recogniser is to be had here: a recogniser hears what the start's
// `say` command speaks (UnityStandIn.Player.Say) on the microphone that it was given, and
// recognises it as said.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.CognitiveServices.Speech
{
    public enum ResultReason { NoMatch, RecognizedSpeech }

    public class SpeechConfig
    {
        public string SpeechRecognitionLanguage { get; set; }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            return new SpeechConfig();
        }
    }

    public class SpeechRecognitionResult
    {
        public string Text { get; }
        public ResultReason Reason { get; }

        internal SpeechRecognitionResult(string text, ResultReason reason)
        {
            Text = text;
            Reason = reason;
        }
    }

    public class SpeechRecognitionEventArgs : EventArgs
    {
        public SpeechRecognitionResult Result { get; }

        internal SpeechRecognitionEventArgs(SpeechRecognitionResult result)
        {
            Result = result;
        }
    }

    public class SpeechRecognizer : IDisposable
    {
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;

        private readonly string device;
        private Task raised = Task.CompletedTask;

        public SpeechRecognizer(SpeechConfig config, Audio.AudioConfig audioConfig)
        {
            device = audioConfig.Device;
        }

        private void Hear(string text)
        {
            if (UnityEngine.Microphone.devices.Contains(device))
            {
                // The SDK raises its events in order, on a thread of its own.
                raised = raised.ContinueWith(_ => Recognized?.Invoke(this, new SpeechRecognitionEventArgs(new SpeechRecognitionResult(text, ResultReason.RecognizedSpeech))));
            }
        }

        public Task StartContinuousRecognitionAsync()
        {
            UnityStandIn.Player.Heard += Hear;
            return Task.CompletedTask;
        }

        public Task StopContinuousRecognitionAsync()
        {
            UnityStandIn.Player.Heard -= Hear;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            UnityStandIn.Player.Heard -= Hear;
        }
    }
}

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig
    {
        internal string Device { get; private set; }

        public static AudioConfig FromMicrophoneInput(string deviceName)
        {
            return new AudioConfig { Device = deviceName };
        }
    }
}
