// Stand-in for LeanTween, LTDescr and LeanTweenType: tweens advanced each frame of the stand-in loop by a hidden updater object (not the vendor's code).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed,
    linear,
    easeInCubic,
    easeInQuart
}

public class LTDescr
{
    internal GameObject target;
    internal float duration;
    internal float delay;
    internal float passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal bool pingPong;
    internal bool forward = true;
    internal bool started;
    internal bool destroyOnComplete;
    internal Action begin;
    internal Action<float> apply;
    private Action onComplete;
    private Action<object> onCompleteParam;
    private object completeParam;

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setLoopPingPong()
    {
        pingPong = true;
        return this;
    }

    public LTDescr setDestroyOnComplete(bool doesDestroy)
    {
        destroyOnComplete = doesDestroy;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete)
    {
        onCompleteParam = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam)
    {
        this.onCompleteParam = onComplete;
        completeParam = onCompleteParam;
        return this;
    }

    internal float Eased(float ratio)
    {
        switch (ease)
        {
            case LeanTweenType.easeInCubic: return ratio * ratio * ratio;
            case LeanTweenType.easeInQuart: return ratio * ratio * ratio * ratio;
            default: return ratio;
        }
    }

    internal void Complete()
    {
        if (onComplete != null)
        {
            onComplete();
        }
        if (onCompleteParam != null)
        {
            onCompleteParam(completeParam);
        }
        if (destroyOnComplete && target != null)
        {
            UnityEngine.Object.Destroy(target);
        }
    }
}

public static class LeanTween
{
    /// <summary>
    /// Tweens are kept in this list, which grows as needed, so any number can run at once; the real
    /// LeanTween sizes a fixed pool in init and logs an error when that pool is full.
    /// </summary>
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTweenUpdater updater;

    public static void init()
    {
        if (updater == null)
        {
            tweens.Clear();
            var go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            updater = go.AddComponent<LeanTweenUpdater>();
        }
    }

    private static LTDescr Add(GameObject target, float time, Action begin, Action<float> apply)
    {
        init();
        var d = new LTDescr();
        d.target = target;
        d.duration = time;
        d.begin = begin;
        d.apply = apply;
        tweens.Add(d);
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, time, () => from = t.position, r => t.position = from + (to - from) * r);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, time, () => from = t.localPosition, r => t.localPosition = from + (to - from) * r);
    }

    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        float from = 0f;
        return Add(gameObject, time, () => from = t.localPosition.z, r =>
        {
            Vector3 p = t.localPosition;
            p.z = from + (to - from) * r;
            t.localPosition = p;
        });
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, time, () => from = t.localEulerAngles, r => t.localEulerAngles = from + (to - from) * r);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, time, () => from = t.localScale, r => t.localScale = from + (to - from) * r);
    }

    public static LTDescr textColor(RectTransform rectTransform, Color to, float time)
    {
        var text = rectTransform.GetComponent<UnityEngine.UI.Text>();
        Color from = to;
        return Add(rectTransform.gameObject, time, () => { if (text != null) from = text.color; }, r => { if (text != null) text.color = Color.Lerp(from, to, r); });
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
    }

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
    {
        return Add(gameObject, time, null, r => callOnUpdate(Color.Lerp(from, to, r)));
    }

    public static void cancel(GameObject gameObject)
    {
        tweens.RemoveAll(d => d.target == gameObject);
    }

    public static bool isTweening(GameObject gameObject)
    {
        return tweens.Exists(d => d.target == gameObject);
    }

    internal static void Advance(float deltaTime)
    {
        foreach (var d in tweens.ToArray())
        {
            if (!tweens.Contains(d))
            {
                continue;
            }
            if (d.target == null)
            {
                tweens.Remove(d);
                continue;
            }
            float dt = deltaTime;
            if (d.delay > 0f)
            {
                d.delay -= dt;
                if (d.delay > 0f)
                {
                    continue;
                }
                dt = -d.delay;
            }
            if (!d.started)
            {
                d.started = true;
                if (d.begin != null)
                {
                    d.begin();
                }
            }
            d.passed += dt;
            float ratio = d.duration > 0f ? Mathf.Min(d.passed / d.duration, 1f) : 1f;
            d.apply(d.Eased(d.forward ? ratio : 1f - ratio));
            if (ratio < 1f)
            {
                continue;
            }
            if (d.pingPong)
            {
                d.forward = !d.forward;
                d.passed = d.duration > 0f ? d.passed - d.duration : 0f;
                continue;
            }
            tweens.Remove(d);
            d.Complete();
        }
    }
}

// The hidden object's script that advances the tweens each frame.
internal class LeanTweenUpdater : MonoBehaviour
{
    private void Update()
    {
        LeanTween.Advance(Time.deltaTime);
    }
}
