// Stand-in for UnityEngine.Input, KeyCode, Touch, TouchPhase: input the host or a test performs for the coming frame (not Unity's code).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only nine of Unity's key codes are defined in this stub, and each has the same number as in
    /// Unity.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Comma = 44,
        Period = 46,
        Slash = 47,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>
    /// This stub's Touch has only fingerId, deltaPosition and phase, while Unity's Touch also
    /// carries position, tapCount and other data.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> pendingKeys = new List<KeyValuePair<KeyCode, bool>>();
        static readonly List<KeyCode> releaseNextFrame = new List<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] pendingTouches;
        static Touch[] currentTouches = new Touch[0];

        // host: presses (true) or releases (false) a key from the coming frame on.
        public static void SetKey(KeyCode key, bool pressed)
        {
            pendingKeys.Add(new KeyValuePair<KeyCode, bool>(key, pressed));
        }

        // host: presses a key for the coming frame only; it is released the frame after.
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            releaseNextFrame.Add(key);
        }

        // host: holds or releases a mouse button.
        public static void SetMouseButton(int button, bool pressed)
        {
            mouseHeld[button] = pressed;
        }

        // host: sets an axis value (e.g. "Horizontal", "Mouse X") until changed.
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        // host: the touches of the coming frame only.
        public static void SetTouches(params Touch[] touches)
        {
            pendingTouches = touches;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            List<KeyValuePair<KeyCode, bool>> actions = new List<KeyValuePair<KeyCode, bool>>(pendingKeys);
            pendingKeys.Clear();
            foreach (KeyCode k in releaseNextFrame) pendingKeys.Add(new KeyValuePair<KeyCode, bool>(k, false));
            releaseNextFrame.Clear();
            foreach (KeyValuePair<KeyCode, bool> a in actions)
            {
                if (a.Value && held.Add(a.Key)) down.Add(a.Key);
                if (!a.Value && held.Remove(a.Key)) up.Add(a.Key);
            }
            currentTouches = pendingTouches ?? new Touch[0];
            pendingTouches = null;
        }

        internal static void ResetState()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            pendingKeys.Clear();
            releaseNextFrame.Clear();
            for (int i = 0; i < mouseHeld.Length; i++) mouseHeld[i] = false;
            axes.Clear();
            pendingTouches = null;
            currentTouches = new Touch[0];
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static bool GetMouseButton(int button) { return button >= 0 && button < mouseHeld.Length && mouseHeld[button]; }

        public static float GetAxis(string axisName)
        {
            float v;
            // An axis that was never set gives 0 in this stub, unlike Unity, which throws an
            // ArgumentException for an axis not set up in its input settings.
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch GetTouch(int index) { return currentTouches[index]; }
    }
}
