// Stand-in for TouchKit (TouchKit, TKAbstractGestureRecognizer, TKPanRecognizer, TKButtonRecognizer, TKRect): recognizers raise their events when the host performs touches (not the vendor's code).
using System;
using System.Collections.Generic;
using UnityEngine;

public struct TKRect
{
    private float x;
    private float y;
    private float width;
    private float height;

    public TKRect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    internal bool contains(Vector2 point)
    {
        return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
    }
}

public abstract class TKAbstractGestureRecognizer
{
    public TKRect? boundaryFrame;

    protected Vector2 lastTouchLocation;

    public Vector2 touchLocation()
    {
        return lastTouchLocation;
    }

    internal bool Accepts(Vector2 point)
    {
        return !boundaryFrame.HasValue || boundaryFrame.Value.contains(point);
    }
}

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPanRecognizer> gestureRecognizedEvent;
    public event Action<TKPanRecognizer> gestureCompleteEvent;

    public Vector2 deltaTranslation;
    public int minimumNumberOfTouches = 1;

    // host: a one-finger pan from a screen point to another, in even steps (one recognized event per step).
    public void PerformPan(Vector2 from, Vector2 to, int steps = 1)
    {
        lastTouchLocation = from;
        Vector2 step = (to - from) / Mathf.Max(1, steps);
        for (int i = 0; i < Mathf.Max(1, steps); i++)
        {
            deltaTranslation = step;
            lastTouchLocation = lastTouchLocation + step;
            if (gestureRecognizedEvent != null)
            {
                gestureRecognizedEvent(this);
            }
        }
        deltaTranslation = Vector2.zero;
        if (gestureCompleteEvent != null)
        {
            gestureCompleteEvent(this);
        }
    }
}

public class TKButtonRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKButtonRecognizer> onSelectedEvent;
    public event Action<TKButtonRecognizer> onDeselectedEvent;
    public event Action<TKButtonRecognizer> onTouchUpInsideEvent;

    public TKButtonRecognizer(TKRect defaultFrame)
    {
        boundaryFrame = defaultFrame;
    }

    // host: a touch goes down at a screen point and is lifted at another (a tap when they are the same).
    public void PerformTouch(Vector2 down, Vector2 up)
    {
        lastTouchLocation = down;
        if (onSelectedEvent != null)
        {
            onSelectedEvent(this);
        }
        lastTouchLocation = up;
        if (Accepts(up))
        {
            if (onTouchUpInsideEvent != null)
            {
                onTouchUpInsideEvent(this);
            }
        }
        else if (onDeselectedEvent != null)
        {
            onDeselectedEvent(this);
        }
    }
}

// Holds the added recognizers for the scene that added them: its hidden object goes with the scene.
public class TouchKit : MonoBehaviour
{
    public static int maxTouchesToProcess = 2;

    private static TouchKit instance;
    private readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

    private static TouchKit Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("TouchKit").AddComponent<TouchKit>();
            }
            return instance;
        }
    }

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        Instance.recognizers.Add(recognizer);
    }

    public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (instance != null)
        {
            instance.recognizers.Remove(recognizer);
        }
    }

    // host: a pan from one screen point to another, given to each pan recognizer whose frame holds the start.
    public static void PerformPan(Vector2 from, Vector2 to, int steps = 1)
    {
        if (instance == null)
        {
            return;
        }
        foreach (var r in instance.recognizers.ToArray())
        {
            var pan = r as TKPanRecognizer;
            if (pan != null && pan.Accepts(from))
            {
                pan.PerformPan(from, to, steps);
            }
        }
    }

    // host: a touch down and up, given to each button recognizer whose frame holds the down point.
    public static void PerformTouch(Vector2 down, Vector2 up)
    {
        if (instance == null)
        {
            return;
        }
        foreach (var r in instance.recognizers.ToArray())
        {
            var button = r as TKButtonRecognizer;
            if (button != null && button.Accepts(down))
            {
                button.PerformTouch(down, up);
            }
        }
    }
}
