// Part of a plain stand-in of the Unity engine for running the scripts without Unity: time, input, screen, application settings, resources, logging.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Static engine state for the scripts (clock, input, screen, settings, resources, log); the
    /// host drives it through Input's Set methods and the internal Reset and EndFrame methods.
    /// </summary>
    public static class Time
    {
        internal static double t, ut, ft;
        internal static float dt, udt;
        internal static bool inFixed;
        static float scale = 1f;
        public static float time => (float)(inFixed ? ft : t);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => (float)ut;
        public static float unscaledDeltaTime => udt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static int frameCount { get; internal set; }
        internal static void Reset() { t = ut = ft = 0; dt = udt = 0; inFixed = false; scale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Vector3 mouse;
        static Touch[] touchList = new Touch[0];
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => mouse;
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index) => touchList[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // Host side: a change of state also raises the key's down or up flag until the end of the next frame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }
        public static void SetMouse(Vector2 position, bool pressed) { mouse = position; SetKey(KeyCode.Mouse0, pressed); }
        public static void SetTouches(Touch[] t) { touchList = t ?? new Touch[0]; }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); mouse = Vector3.zero; touchList = new Touch[0]; multiTouchEnabled = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 here, whereas Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "Program");
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only writes the URL to the log, whereas Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class QualitySettings
    {
        static int level = 5;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// The range is fixed at 0 to 5 and applyExpensiveChanges is ignored, whereas in Unity the
        /// range follows the project's quality levels.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, 5);
        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(level + 1);
        public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(level - 1);
        internal static void Reset() => level = 5;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get; set; } = 8192;
        public static int graphicsMemorySize { get; set; } = 1024;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        internal static readonly List<string> folders = new List<string>();

        public static Object Load(string path)
        {
            if (registered.TryGetValue(path, out var o) && o) return o;
            foreach (var dir in folders)
            {
                var full = Path.Combine(dir, path);
                var d = Path.GetDirectoryName(full);
                if (!Directory.Exists(d)) continue;
                var f = Directory.GetFiles(d, Path.GetFileName(full) + ".*").OrderBy(x => x, StringComparer.Ordinal).FirstOrDefault();
                if (f != null) return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
            }
            return null;
        }
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string prefix, object message) { lock (gate) Console.Error.WriteLine(prefix + (message ?? "Null")); }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
    }
}
