// Stand-in for UnityEngine (Debug, Application, Time, PlayerPrefs): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, Android = 11, LinuxPlayer = 13 }

    public static class Debug
    {
        static void Write(LogType t, string msg, string trace, string shown = null)
        {
            Console.WriteLine($"[{t}] {shown ?? msg}");
            Application.RaiseLog(msg, trace, t);
        }
        static string Trace() => new System.Diagnostics.StackTrace(2, false).ToString();
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", Trace());
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Trace());
        public static void LogException(Exception e) => Write(LogType.Exception, $"{e.GetType().Name}: {e.Message}", e.StackTrace ?? "", e.ToString());
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
        static readonly string defRoot = Path.Combine(Path.GetTempPath(), "unity-standin");
        public static string persistentDataPath { get; internal set; } = Path.Combine(defRoot, "persistent");
        public static string temporaryCachePath { get; internal set; } = Path.Combine(defRoot, "cache");
        public static string dataPath { get; internal set; } = Path.Combine(defRoot, "data");
        public static string streamingAssetsPath { get; internal set; } = Path.Combine(defRoot, "StreamingAssets");
        public static RuntimePlatform platform => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Unity ends the player here, but this only sets EngineHost.QuitRequested, and the calling
        /// code keeps running.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
        /// <summary>
        /// Nothing is opened; the URL is only added to EngineHost.OpenedUrls.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
    }

    public static class Time
    {
        internal static double time_, unscaledTime_, fixedTime_;
        internal static float scaledDelta, unscaledDelta;
        internal static bool inFixed;
        public static float deltaTime => inFixed ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => inFixed ? fixedDeltaTime : unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => (float)(inFixed ? fixedTime_ : time_);
        public static double timeAsDouble => inFixed ? fixedTime_ : time_;
        public static float unscaledTime => (float)unscaledTime_;
        /// <summary>
        /// This moves forward only with the simulated frames, by EngineHost.FrameTime each, and not
        /// with wall-clock time as it does in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTime_;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        internal static void Reset() { time_ = unscaledTime_ = fixedTime_ = 0; scaledDelta = unscaledDelta = 0; inFixed = false; timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> data = new Dictionary<string, int>();
        static string file;
        internal static void Load(string path)
        {
            file = path; data = new Dictionary<string, int>();
            if (!File.Exists(path)) return;
            try
            {
                var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                foreach (var kv in raw) if (kv.Value is long l) data[kv.Key] = (int)l;
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
        }
        public static void Save() { if (file != null) File.WriteAllText(file, JsonConvert.SerializeObject(data, Formatting.Indented)); }
        /// <summary>
        /// The file is written on every call, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetInt(string key, int value) { data[key] = value; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => data.TryGetValue(key, out var v) ? v : defaultValue;
    }
}
