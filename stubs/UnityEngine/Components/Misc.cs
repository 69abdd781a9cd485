// Stand-in for UnityEngine's CullingGroup, Gizmos, RenderSettings, Caching, TextAsset and TouchScreenKeyboard: keep settings; draw, cache and show nothing (not Unity's code).
using System;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public struct CullingGroupEvent
    {
        public bool isVisible { get; internal set; }
    }

    // Nothing is rendered, so no sphere ever changes visibility and onStateChanged is never raised.
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
        }

        public void SetBoundingSphereCount(int count)
        {
        }

        public void Dispose()
        {
            onStateChanged = null;
            targetCamera = null;
        }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static Material skybox { get; set; }
    }

    public sealed class Caching
    {
        // The download cache is always empty here.
        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }

    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset(string text)
        {
            content = text ?? "";
        }

        public string text
        {
            get { return content; }
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    // No keyboard shows: the host types the text and sets done, as the user would.
    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool done { get; set; } // host: set when the user finishes typing

        public static TouchScreenKeyboard Last { get; private set; } // host: the keyboard opened last

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
            keyboard.text = text;
            Last = keyboard;
            return keyboard;
        }
    }
}
