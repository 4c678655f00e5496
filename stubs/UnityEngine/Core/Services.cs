// Stand-in for the Unity engine: Time, Input, KeyCode, Debug, Application, Cursor, Screen, Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal const float Frame = 0.02f;   // one frame of unscaled time
        internal static double t, ut, ft, lastFixedUt;
        internal static bool inFixed;
        static float dt;

        public static float time => (float)(inFixed ? ft : t);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // Unscaled time between the last two fixed steps.
        public static float fixedUnscaledDeltaTime { get; private set; } = 0.02f;
        public static int frameCount { get; private set; }

        /// <summary>
        /// Each frame advances a fixed 0.02 s of unscaled time, not the real elapsed time that
        /// Unity uses; at timeScale 0.5, deltaTime is 0.01 and time grows by 0.01 a frame.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Frame;
            ut += Frame;
            dt = Frame * timeScale;
            t += dt;
        }

        internal static void BeginFixed()
        {
            inFixed = true;
            ft += fixedDeltaTime;
            if (ut > lastFixedUt) fixedUnscaledDeltaTime = (float)(ut - lastFixedUt);
            lastFixedUt = ut;
        }

        internal static void Reset()
        {
            t = ut = ft = lastFixedUt = 0; dt = 0; inFixed = false;
            unscaledDeltaTime = 0; timeScale = 1f; fixedDeltaTime = fixedUnscaledDeltaTime = 0.02f; frameCount = 0;
        }
    }

    public enum KeyCode
    {
        Escape = 27, Space = 32,
        A = 97, D = 100, E, F, R = 114, S, W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1
    }

    // Keys are held by the host (EngineHost.HoldKeys); each frame takes a snapshot.
    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

        internal static void Advance() { before = now; now = new HashSet<KeyCode>(held); }
        // Keys let go count as released before the next frame, so holding them again is a new press.
        internal static void Hold(IEnumerable<KeyCode> keys) { held = new HashSet<KeyCode>(keys); now.IntersectWith(held); }
        internal static void Reset() { held = new HashSet<KeyCode>(); now = new HashSet<KeyCode>(); before = new HashSet<KeyCode>(); }

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !before.Contains(key);

        /// <summary>
        /// Keys give a raw -1, 0 or 1 at once, without the sensitivity and gravity smoothing that
        /// Unity applies, and the mouse axes always read 0.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow),
            "Mouse X" or "Mouse Y" => 0f,
            _ => throw new ArgumentException($"Input Axis {axisName} is not setup.")
        };

        static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) =>
            (GetKey(plus) || GetKey(plus2) ? 1f : 0f) - (GetKey(minus) || GetKey(minus2) ? 1f : 0f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static void Quit() => EngineHost.quitRequested = true;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> table = new Dictionary<string, Object>();
        public static Object Load(string path) => table.TryGetValue(path, out var o) && o ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }
}
