// Stand-in for TouchScript.Gestures: gesture components that raise their events when the host or a test performs them (not the vendor's code).
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public enum GestureState
        {
            Possible,
            Began,
            Changed,
            Ended,
            Cancelled,
            Failed,
            Recognized = Ended
        }

        public GestureState State { get; protected set; }

        public Vector2 ScreenPosition { get; protected set; }

        // A disabled gesture, or one on an inactive object, recognizes nothing.
        protected bool CanPerform()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        protected void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;

        // host: a tap at this screen point.
        public void PerformTap(Vector2 screenPosition)
        {
            if (!CanPerform())
            {
                return;
            }
            ScreenPosition = screenPosition;
            State = GestureState.Recognized;
            Raise(Tapped);
        }
    }

    public class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;

        // host: a touch goes down at this screen point.
        public void PerformPress(Vector2 screenPosition)
        {
            if (!CanPerform())
            {
                return;
            }
            ScreenPosition = screenPosition;
            State = GestureState.Recognized;
            Raise(Pressed);
        }
    }

    public class ReleaseGesture : Gesture
    {
        public event EventHandler<EventArgs> Released;

        // host: the touch is lifted at this screen point.
        public void PerformRelease(Vector2 screenPosition)
        {
            if (!CanPerform())
            {
                return;
            }
            ScreenPosition = screenPosition;
            State = GestureState.Recognized;
            Raise(Released);
        }
    }

    public class SwipeGesture : Gesture
    {
        public event EventHandler<EventArgs> Swiped;

        public Vector2 ScreenSwipeVector { get; private set; }

        // host: a swipe along this vector, starting at a screen point.
        public void PerformSwipe(Vector2 swipeVector, Vector2 startPosition = default(Vector2))
        {
            if (!CanPerform())
            {
                return;
            }
            ScreenSwipeVector = swipeVector;
            ScreenPosition = startPosition + swipeVector;
            State = GestureState.Recognized;
            Raise(Swiped);
        }
    }

    public class TransformGestureBase : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted;
        public event EventHandler<EventArgs> Transformed;
        public event EventHandler<EventArgs> TransformCompleted;

        public Vector3 DeltaPosition { get; private set; }

        public float DeltaScale { get; private set; }

        // host: the transform begins with a touch at this screen point.
        public void BeginTransform(Vector2 screenPosition)
        {
            if (!CanPerform())
            {
                return;
            }
            ScreenPosition = screenPosition;
            DeltaPosition = Vector3.zero;
            DeltaScale = 1f;
            State = GestureState.Began;
            Raise(TransformStarted);
        }

        // host: one frame of the transform: the touch moves by deltaPosition and the pinch scales by deltaScale.
        public void PerformTransform(Vector3 deltaPosition, float deltaScale = 1f)
        {
            if (!CanPerform())
            {
                return;
            }
            ScreenPosition = ScreenPosition + new Vector2(deltaPosition.x, deltaPosition.y);
            DeltaPosition = deltaPosition;
            DeltaScale = deltaScale;
            State = GestureState.Changed;
            Raise(Transformed);
        }

        // host: the touch is lifted and the transform ends.
        public void EndTransform()
        {
            if (!CanPerform())
            {
                return;
            }
            DeltaPosition = Vector3.zero;
            DeltaScale = 1f;
            State = GestureState.Ended;
            Raise(TransformCompleted);
        }
    }

    public class TransformGesture : TransformGestureBase
    {
    }

    public class ScreenTransformGesture : TransformGestureBase
    {
    }
}
