// Plain stand-in of the Unity engine's small services: Debug, Application, Input, Microphone, Color, SceneManager and more.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");

        public static void LogException(Exception exception) =>
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        static void Write(LogType type, string condition, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : "Error: ";
            string trace = type == LogType.Exception && stackTrace != "" ? Environment.NewLine + stackTrace : "";
            WriteLine(prefix + condition + trace);
            Application.Raise(condition, stackTrace, type);
        }

        internal static void WriteLine(string line)
        {
            lock (gate)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised on the main thread: a message from another thread at the next frame.</summary>
        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;

        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
                return string.IsNullOrEmpty(v) ? "1.0" : v;
            }
        }

        /// <summary>
        /// Only writes the address to the console, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.WriteLine("Application.OpenURL: " + url);

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived == null) return;
            void Send()
            {
                try { logMessageReceived?.Invoke(condition, stackTrace, type); }
                catch (Exception) { }
            }
            if (Engine.OnMainThread) Send();
            else Engine.context.Post(_ => Send(), null);
        }
    }

    public static class Time
    {
        public static int frameCount => Engine.frame;
    }

    public enum FullScreenMode { ExclusiveFullScreen }

    public static class Screen
    {
        /// <summary>
        /// Does nothing here; Unity changes the screen resolution and mode.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed sizes here, whatever the real display, unlike Unity, which reports the display's
        /// native resolution.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>The keys the scripts read and a form needs (the start parses their names).</summary>
    public enum KeyCode
    {
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304,
    }

    /// <summary>Keys come from Player.PressKeys: down for one frame.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        /// <summary>
        /// True only in the one frame a key goes down, the same as GetKeyDown, while Unity's GetKey
        /// stays true for every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Microphone
    {
        /// <summary>From UNITY_MICROPHONES (comma-separated); one "Default Microphone" without it.</summary>
        public static string[] devices
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("UNITY_MICROPHONES") ?? "";
                string[] names = setting.Split(',').Select(s => s.Trim()).Where(s => s != "").ToArray();
                return names.Length > 0 ? names : new[] { "Default Microphone" };
            }
        }

        static readonly Dictionary<string, (Stopwatch watch, AudioClip clip, int frequency)> recording =
            new Dictionary<string, (Stopwatch, AudioClip, int)>();

        /// <summary>Records into a looping clip from now on, until End.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            // The loop argument is ignored, so GetPosition always wraps, while Unity stops a
            // recording started with loop false once the clip is full.
            var clip = new AudioClip { samples = lengthSec * frequency };
            recording[deviceName ?? ""] = (Stopwatch.StartNew(), clip, frequency);
            return clip;
        }

        /// <summary>Where the device writes in its clip: the samples recorded since Start, wrapped; 0 when not recording.</summary>
        public static int GetPosition(string deviceName) =>
            recording.TryGetValue(deviceName ?? "", out var r) ? (int)(r.watch.Elapsed.TotalSeconds * r.frequency % r.clip.samples) : 0;

        public static void End(string deviceName) => recording.Remove(deviceName ?? "");
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; internal set; }

        /// <summary>The stand-in records silence.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Clear(data, 0, data.Length);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour { }

    /// <summary>Compared field by field, by the struct's own Equals.</summary>
    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    public static class ColorUtility
    {
        static int Byte(float v) => (int)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        public static string ToHtmlStringRGB(Color color) => $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";
    }

    public sealed class Sprite : Object { }

    public static class Canvas
    {
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The load happens at the end of the current frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);

        public static void LoadScene(string sceneName) => Engine.RequestLoad(Engine.scenes.FindIndex(s => s.name == sceneName));
    }
}
