// Stand-in for TouchScript's TouchManager, ITouchManager, ITouch, TouchEventArgs and TouchHit: touches are begun by the host or a test (not the vendor's code).
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Hit;

namespace TouchScript
{
    public interface ITouch
    {
        int Id { get; }
    }

    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(IList<ITouch> touches)
        {
            Touches = touches;
        }

        public IList<ITouch> Touches { get; private set; }
    }

    public interface ITouchManager
    {
        event EventHandler<TouchEventArgs> TouchesBegan;
        bool GetHitTarget(Vector2 position, out TouchHit hit);
        void CancelTouch(int id);
    }

    public sealed class TouchManager : ITouchManager
    {
        private class Touch : ITouch
        {
            public int Id { get; set; }
            public Vector2 Position { get; set; }
        }

        private static readonly TouchManager instance = new TouchManager();
        private int nextId;

        // host: what a screen point hits (a test sets it; by default nothing is hit, as raycasts find nothing).
        public Func<Vector2, Transform> HitTest;

        private TouchManager()
        {
        }

        public static ITouchManager Instance
        {
            get { return instance; }
        }

        // host: the stand-in manager itself, to begin touches.
        public static TouchManager Host
        {
            get { return instance; }
        }

        public event EventHandler<TouchEventArgs> TouchesBegan;

        public bool GetHitTarget(Vector2 position, out TouchHit hit)
        {
            Transform target = HitTest != null ? HitTest(position) : null;
            hit = new TouchHit(target);
            return target != null;
        }

        public void CancelTouch(int id)
        {
        }

        // host: a touch begins at this screen point; returns its id.
        public int BeginTouch(Vector2 position)
        {
            var touch = new Touch { Id = nextId++, Position = position };
            var handler = TouchesBegan;
            if (handler != null)
            {
                handler(this, new TouchEventArgs(new List<ITouch> { touch }));
            }
            return touch.Id;
        }
    }
}

namespace TouchScript.Hit
{
    public struct TouchHit
    {
        public TouchHit(Transform transform)
        {
            Transform = transform;
        }

        public Transform Transform { get; private set; }
    }
}
