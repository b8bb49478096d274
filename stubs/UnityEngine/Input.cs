// Stand-in for Unity's time, input, screen, cursor and PlayerPrefs (UnityEngine). The frame loop
// in Engine.cs moves the clock and feeds the keys; PlayerPrefs live in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        // Counted up from the bottom of the screen, as in Unity.
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    // Unity's own numbers for the keys.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => Strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Strings[key] = value;
        public static void Save() { }
    }
}
