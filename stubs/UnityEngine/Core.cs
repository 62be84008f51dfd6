// Stand-in for UnityEngine (Debug, Application, Time, PlayerPrefs): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, Switch = 32 }

    public static class Debug
    {
        public static bool isDebugBuild => true;
        static void Write(LogType t, string msg, string trace, string shown = null)
        {
            Console.WriteLine($"[{(t == LogType.Assert ? "Error" : t.ToString())}] {shown ?? msg}");
            Application.RaiseLog(msg, trace, t);
        }
        static string Trace() => new System.Diagnostics.StackTrace(2, false).ToString();
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", Trace());
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Trace());
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, $"{e.GetType().Name}: {e.Message}", e.StackTrace ?? "", e.ToString());
        public static void LogException(Exception e, Object context) => LogException(e);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Trace()); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString(), Trace()); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c = default, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c = default, float duration = 0, bool depthTest = true) { }
        public static void Break() { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        internal static void RaiseLog(string c, string s, LogType t) { logMessageReceived?.Invoke(c, s, t); logMessageReceivedThreaded?.Invoke(c, s, t); }
        internal static void RaiseQuitting() => quitting?.Invoke();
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
        public static bool runInBackground { get; set; }
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string unityVersion => "2019.4.0f1";
        public static string identifier { get; set; } = "com.company.game";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { EngineHost.QuitRequested = true; RaiseQuitting(); }
        public static void Quit(int exitCode) => Quit();
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
    }

    public static class Time
    {
        internal static double time_, unscaledTime_, fixedTime_, levelLoadTime;
        internal static float scaledDelta, unscaledDelta;
        internal static bool inFixed;
        public static float deltaTime => inFixed ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => inFixed ? fixedDeltaTime : unscaledDelta;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float time => (float)(inFixed ? fixedTime_ : time_);
        public static double timeAsDouble => inFixed ? fixedTime_ : time_;
        public static float fixedTime => (float)fixedTime_;
        public static float unscaledTime => (float)unscaledTime_;
        public static float realtimeSinceStartup => (float)unscaledTime_;
        public static float timeSinceLevelLoad => (float)(time_ - levelLoadTime);
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        internal static void Reset() { time_ = unscaledTime_ = fixedTime_ = levelLoadTime = 0; scaledDelta = unscaledDelta = 0; inFixed = false; timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data = new Dictionary<string, object>();
        static string file;
        internal static void Load(string path)
        {
            file = path; data = new Dictionary<string, object>();
            if (!File.Exists(path)) return;
            try
            {
                var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                foreach (var kv in raw) data[kv.Key] = kv.Value is long l ? (int)l : kv.Value is double d ? (float)d : kv.Value?.ToString();
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
        }
        public static void Save() { if (file != null) File.WriteAllText(file, JsonConvert.SerializeObject(data, Formatting.Indented)); }
        static void Set(string key, object v) { data[key] = v; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => data.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => data.ContainsKey(key);
        public static void DeleteKey(string key) { if (data.Remove(key)) Save(); }
        public static void DeleteAll() { data.Clear(); Save(); }
    }
}
