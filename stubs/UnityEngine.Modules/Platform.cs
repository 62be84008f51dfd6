// Stand-in for UnityEngine (Screen, Cursor, Resources, ScreenCapture, QualitySettings): plain engine replacement so the game's scripts run on .NET.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0) { Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class ScreenCapture
    {
        public static readonly List<string> Captured = new List<string>();
        /// <summary>
        /// Unlike Unity, which saves an image of the rendered frame to that path, this stub writes
        /// no file. It only appends the filename to Captured, and superSize is ignored.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize = 1) => Captured.Add(filename);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    internal static class ModuleState
    {
        internal static void Reset()
        {
            Input.ResetInputAxes();
            EventSystems.EventSystem.PointerOverGameObject = false;
            Screen.width = 1920; Screen.height = 1080; Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Cursor.visible = true; AudioListener.volume = 1f; AudioListener.pause = false;
            ScreenCapture.Captured.Clear(); Physics2D.gravity = new Vector2(0f, -9.81f);
        }
    }
}
