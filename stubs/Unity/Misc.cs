// Plain stand-in of the Unity engine's small services: Debug, Application, Time, Screen, Display, QualitySettings, Input and KeyCode, Microphone, AudioClip, AudioSource, Color, ColorUtility, Sprite, Canvas and SceneManager.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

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

        /// <summary>Raised on the main thread; a message logged on another thread arrives at the next frame.</summary>
        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;

        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
                return string.IsNullOrEmpty(v) ? "1.0" : v;
            }
        }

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
        public static float time => (float)Engine.time;
        public static float deltaTime => (float)Engine.deltaTime;
        public static int frameCount => Engine.frame;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    }

    /// <summary>Keys come from Player.PressKeys: down for one frame.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        public static bool GetKey(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Microphone
    {
        static readonly HashSet<string> recording = new HashSet<string>();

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

        static string Device(string deviceName) => string.IsNullOrEmpty(deviceName) ? devices[0] : deviceName;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string device = Device(deviceName);
            if (!devices.Contains(device))
            {
                Debug.LogError($"Starting Microphone failed: no device named '{device}'.");
                return null;
            }
            lock (recording) recording.Add(device);
            return new AudioClip("Microphone", lengthSec * frequency, 1, frequency);
        }

        public static void End(string deviceName)
        {
            lock (recording) recording.Remove(Device(deviceName));
        }

        public static bool IsRecording(string deviceName)
        {
            lock (recording) return recording.Contains(Device(deviceName));
        }

        internal static void Reset()
        {
            lock (recording) recording.Clear();
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        /// <summary>The stand-in records silence.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Clear(data, 0, data.Length);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour { }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

        // Approximate, as Unity compares colours.
        public static bool operator ==(Color x, Color y)
        {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }

        public static bool operator !=(Color x, Color y) => !(x == y);
        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public static class ColorUtility
    {
        static int Byte(float v) => (int)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        public static string ToHtmlStringRGB(Color color) => $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";
    }

    /// <summary>A plain asset; the public constructor makes blank placeholders.</summary>
    public sealed class Sprite : Object
    {
        public Sprite() { }
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The load happens at the end of the current frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);

        public static void LoadScene(string sceneName)
        {
            int index = Engine.scenes.FindIndex(s => s.name == sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Engine.RequestLoad(index);
        }

        public static Scene GetActiveScene()
        {
            int i = Engine.activeScene;
            return new Scene { buildIndex = i, name = i >= 0 && i < Engine.scenes.Count ? Engine.scenes[i].name : "" };
        }
    }
}
