/*
 * Queues tweens that move a character from its position to a target transform, one at a time, and
 * can scale the animator to fit. Tween holds one entry's target or per-lane targets, easing,
 * timing, start trigger and callbacks. TweenManager's queue head is the running or next entry, and
 * removed entries are pooled for GetNewTween. StartTween drops earlier entries and runs the Tween
 * coroutine. StopTween fires the head's OnEnd, removes it and chains only to an entry whose
 * trigger is OnTweenEnded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class Tween
{
    public string tweenName;
    /// <summary>
    /// With more than one target, the manager picks index currentLane + 1, so lanes -1, 0 and 1 map
    /// to targets 0, 1 and 2.
    /// </summary>
    public Transform[] tweenTargets;
    public Transform tweenTarget;
    public EaseType tweenEaseType;
    /// <summary>
    /// Fraction of the entered animation to play over the tween's length; 0 or less makes the
    /// manager set animator speed to 1.
    /// </summary>
    public float tweenEndTime;
    public TweenTrigger tweenStartTrigger;
    /// <summary>
    /// When positive, this is the tween's length in seconds; otherwise a character tween's length
    /// comes from distance and motor speed.
    /// </summary>
    public float tweenDuration;
    public int laneNumber;

    public Action OnStart;
    public Action OnTween;
    public Action OnEnd;

    /// <summary>
    /// Used by GetNewTween when the pool is empty. The other constructors add their callbacks with
    /// += instead of assigning them.
    /// </summary>
    public Tween() {}

    public Tween(string name, Transform[] targets, EaseType easeType = EaseType.None, float endNormalizedTime = 1f, TweenTrigger trigger = TweenTrigger.None, Action onStart = null, Action onEnd = null)
    {
        tweenName = name;
        tweenTargets = targets;
        tweenTarget = null;
        tweenEaseType = easeType;
        tweenEndTime = endNormalizedTime;
        tweenStartTrigger = trigger;

        if (onStart != null)
        {
            OnStart += onStart;
        }

        if (onEnd != null)
        {
            OnEnd += onEnd;
        }
    }

    public Tween(string name, Transform target, EaseType easeType = EaseType.None, float endNormalizedTime = 1f, TweenTrigger trigger = TweenTrigger.None, Action onStart = null, Action onEnd = null)
    {
        tweenName = name;
        tweenTarget = target;
        tweenTargets = null;
        tweenEaseType = easeType;
        tweenEndTime = endNormalizedTime;
        tweenStartTrigger = trigger;

        if (onStart != null)
        {
            OnStart += onStart;
        }

        if (onEnd != null)
        {
            OnEnd += onEnd;
        }
    }

    /// <summary>
    /// Blanks every field and callback so a pooled instance carries nothing over; GetNewTween calls
    /// this on reuse.
    /// </summary>
    public void Reset()
    {
        OnStart = null;
        OnTween = null;
        OnEnd = null;
        tweenName = null;
        tweenTargets = null;
        tweenTarget = null;
        tweenEaseType = EaseType.None;
        tweenEndTime = 0f;
        tweenStartTrigger = TweenTrigger.None;
        tweenDuration = 0f;
        laneNumber = 0;
    }

    public void TriggerOnStart()
    {
        if (OnStart != null)
        {
            OnStart();
        }
    }

    public void TriggerOnEnd()
    {
        if (OnEnd != null)
        {
            OnEnd();
        }
    }
}

public class TweenManager : MonoBehaviour
{
    public Action OnTweenStart;
    public Action OnTweenEnd;

    public Transform tweenTarget;
    public bool tweening;
    public float tweenLength;
    public float tweenProgress;
    /// <summary>
    /// Per-frame offset last applied; StopTween hands it to the motor.
    /// </summary>
    [HideInInspector] public Vector3 finalMoveVector;

    private Animator animator;
    private CharacterMotor motor;
    private CharacterController controller;
    /// <summary>
    /// Lerp origin, captured when the current tween starts.
    /// </summary>
    public Vector3 tweenStart = Vector3.zero;
    /// <summary>
    /// Holds 1 / tweenLength, turning elapsed seconds into 0..1 progress, e.g. length 0.5 gives
    /// factor 2.
    /// </summary>
    private float tweenFactor = 0f;
    private EaseType tweenEaseType;
    private float tweenPreferedDuration;
    /// <summary>
    /// True during Clear, so StopTween's call to StartNextTween does not start an entry from a
    /// queue about to be emptied.
    /// </summary>
    private bool clearing = false;
    private Stack<Tween> recycleBin = new Stack<Tween>();

    public List<Tween> tweenQueue = new List<Tween>();
    protected new Transform transform;

    void Awake()
    {
        transform = gameObject.transform;
        animator = GetComponent<Animator>();
        motor = GetComponent<CharacterMotor>();
        controller = GetComponent<CharacterController>();
    }

    public Tween GetTween(string name)
    {
        foreach (Tween t in tweenQueue)
        {
            if (t.tweenName == name)
            {
                return t;
            }
        }

        return null;
    }

    public Tween GetTween(int index)
    {
        if (index < tweenQueue.Count)
        {
            return tweenQueue[index];
        }

        return null;
    }

    /// <summary>
    /// Pops from the pool and resets the entry, otherwise allocates a new one.
    /// </summary>
    public Tween GetNewTween()
    {
        if (recycleBin.Count > 0)
        {
            var t = recycleBin.Pop();
            t.Reset();
            return t;
        }

        return new Tween();
    }

    /// <summary>
    /// With triggerRightAway, clears the queue and any running tween first, so the new entry
    /// becomes index 0 and starts at once. Otherwise it only appends and waits for StartTween or an
    /// OnTweenEnded chain.
    /// </summary>
    public void Add(Tween tween, bool triggerRightAway = false)
    {
        if (triggerRightAway)
        {
            Clear();
        }

        tweenQueue.Add(tween);

        if (triggerRightAway)
        {
            StartTween(0);
        }
    }

    public void Add(string name, Transform[] targets, EaseType easeType = EaseType.None, float endNormalizedTime = 1f, TweenTrigger trigger = TweenTrigger.None, Action onStart = null, Action onEnd = null, bool triggerRightAway = false)
    {
        Tween tween = GetNewTween();
        tween.tweenName = name;
        tween.tweenTargets = targets;
        tween.tweenTarget = null;
        tween.tweenEaseType = easeType;
        tween.tweenEndTime = endNormalizedTime;
        tween.tweenStartTrigger = trigger;
        tween.OnStart = onStart;
        tween.OnEnd = onEnd;

        Add(tween, triggerRightAway);
    }

    public void Add(string name, Transform target, EaseType easeType = EaseType.None, float endNormalizedTime = 1f, TweenTrigger trigger = TweenTrigger.None, Action onStart = null, Action onEnd = null, bool triggerRightAway = false)
    {
        Tween tween = GetNewTween();
        tween.tweenName = name;
        tween.tweenTarget = target;
        tween.tweenTargets = null;
        tween.tweenEaseType = easeType;
        tween.tweenEndTime = endNormalizedTime;
        tween.tweenStartTrigger = trigger;
        tween.OnStart = onStart;
        tween.OnEnd = onEnd;

        Add(tween, triggerRightAway);
    }

    /// <summary>
    /// Index 0 with triggerRightAway stops the running coroutine and starts the new entry without
    /// clearing, so the interrupted entry moves to index 1 without its OnEnd firing. Any other
    /// index with triggerRightAway clears the queue, appends the entry and does not start it.
    /// </summary>
    public void Insert(Tween tween, int index = 0, bool triggerRightAway = false)
    {
        if (triggerRightAway && index != 0)
        {
            Clear();
        }

        // An index past the end appends, e.g. index 5 into a 2-entry queue lands at index 2.
        if (index > tweenQueue.Count - 1)
        {
            tweenQueue.Add(tween);
        }
        else
        {
            tweenQueue.Insert(index, tween);
        }

        if (triggerRightAway && index == 0)
        {
            StopAllCoroutines();
            StartTween(0);
        }
    }

    public void Insert(string name, Transform[] targets, EaseType easeType = EaseType.None, float endNormalizedTime = 1f, TweenTrigger trigger = TweenTrigger.None, Action onStart = null, Action onEnd = null, int index = 0, bool triggerRightAway = false)
    {
        Tween tween = GetNewTween();
        tween.tweenName = name;
        tween.tweenTargets = targets;
        tween.tweenEaseType = easeType;
        tween.tweenEndTime = endNormalizedTime;
        tween.tweenStartTrigger = trigger;
        tween.OnStart = onStart;
        tween.OnEnd = onEnd;

        Insert(tween, index, triggerRightAway);
    }

    /// <summary>
    /// An out-of-range index does nothing; a removed entry goes to the pool.
    /// </summary>
    public void Remove(int index = 0)
    {
        if (tweenQueue.Count > index)
        {
            recycleBin.Push(tweenQueue[index]);
            tweenQueue.RemoveAt(index);
        }
    }

    public void Remove(Tween tween)
    {
        // The tween is pooled only if it was in the queue, so a stray instance is not handed
        // out again later.
        if (tweenQueue.Contains(tween))
        {
            recycleBin.Push(tween);
            tweenQueue.Remove(tween);
        }
    }

    /// <summary>
    /// Removes only the first entry with this name.
    /// </summary>
    public void Remove(string name)
    {
        for (int i = 0; i < tweenQueue.Count; i++)
        {
            if (tweenQueue[i].tweenName == name)
            {
                recycleBin.Push(tweenQueue[i]);
                tweenQueue.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries that are still to be checked.
    /// </summary>
    public void RemoveAll(string name)
    {
        for (int i = tweenQueue.Count - 1; i >= 0; i--)
        {
            Tween t = tweenQueue[i];
            if (t.tweenName == name)
            {
                recycleBin.Push(t);
                tweenQueue.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Pools every entry before index so the chosen one becomes the head; an index at or past Count
    /// does nothing.
    /// </summary>
    public void StartTween(int index = 0)
    {
        if (tweenQueue.Count > index)
        {
            if (index > 0)
            {
                for (int i = 0; i < index; i++)
                {
                    recycleBin.Push(tweenQueue[i]);
                }

                tweenQueue.RemoveRange(0, index);
            }

            StartCoroutine(Tween());
        }
    }

    public void StartTween(string name)
    {
        if (tweenQueue.Count > 0)
        {
            // Pools entries from the front until one named name is found. If none matches, the
            // queue ends empty and nothing starts.
            for (int i = 0; i < tweenQueue.Count; i++)
            {
                if (tweenQueue[i].tweenName != name)
                {
                    recycleBin.Push(tweenQueue[i]);
                    tweenQueue.RemoveAt(i);
                    // Steps back so the entry shifted into slot i is checked next.
                    i--;
                }
                else
                {
                    break;
                }
            }

            if (tweenQueue.Count > 0)
            {
                StartCoroutine(Tween());
            }
        }
    }

    IEnumerator Tween()
    {
        // Fires before the head is checked, so it runs even when the head entry is null.
        if (OnTweenStart != null)
        {
            OnTweenStart();
        }

        var tween = tweenQueue[0];
        if (tween == null)
        {
            yield break;
        }

        tweening = true;

        float distance = 0;
        tweenProgress = 0f;
        tweenStart = transform.position;

        if (tween.tweenTarget != null)
        {
            tweenTarget = tween.tweenTarget;
        }
        else if (tween.tweenTargets != null)
        {
            if (tween.tweenTargets.Length > 1)
            {
                if (motor != null)
                {
                    // Lanes -1, 0 and 1 select targets 0, 1 and 2.
                    tweenTarget = tween.tweenTargets[motor.currentLane + 1];
                }
                else
                {
                    FindClosestTarget();
                }
            }
            else if (tween.tweenTargets.Length == 1)
            {
                tweenTarget = tween.tweenTargets[0];
            }
        }

        if (motor != null)
        {
            // Distance is measured along the motor's dominant horizontal axis. A target behind the
            // direction of travel ends the tween through StopTween, e.g. moving +z with the target
            // 3 units behind gives distance -3, and the signs differ.
            if (Mathf.Abs(motor.moveDirection.z) > Mathf.Abs(motor.moveDirection.x))
            {
                distance = tweenTarget.position.z - transform.position.z;
                if (Mathf.Sign(motor.moveDirection.z) != Mathf.Sign(distance))
                {
                    StopTween();
                    yield break;
                }
            }
            else
            {
                distance = tweenTarget.position.x - transform.position.x;
                if (Mathf.Sign(motor.moveDirection.x) != Mathf.Sign(distance))
                {
                    StopTween();
                    yield break;
                }
            }

            if (tween.tweenDuration > 0)
            {
                tweenLength = tween.tweenDuration;
            }
            else
            {
                // Time to cover the distance at motor speed, e.g. 12 units at speed 8 gives 1.5
                // seconds.
                tweenLength = Mathf.Abs(distance / motor.speed);
            }

            if (animator != null)
            {
                if (tween.tweenEndTime > 0)
                {
                    bool useCurrentAnimState = false;
                    var currentAnimState = animator.GetCurrentAnimatorStateInfo(0);
                    int currentAnimNameHash = currentAnimState.fullPathHash;

                    // Waits frames, up to the tween length, until the animator changes state or enters
                    // a transition, so the length used is that of the animation actually being entered.
                    float waited = 0f;
                    while (!animator.IsInTransition(0) && waited < tweenLength)
                    {
                        if (currentAnimNameHash == animator.GetCurrentAnimatorStateInfo(0).fullPathHash)
                        {
                            waited += Time.deltaTime;
                            yield return null;
                        }
                        else
                        {
                            currentAnimState = animator.GetCurrentAnimatorStateInfo(0);
                            useCurrentAnimState = true;
                            break;
                        }
                    }

                    float animLength = 0f;
                    if (useCurrentAnimState)
                    {
                        animLength = currentAnimState.length;
                    }
                    else
                    {
                        // With no state change seen, the next state's length is taken; a length of
                        // 0 leaves animator speed unchanged.
                        animLength = animator.GetNextAnimatorStateInfo(0).length;
                    }

                    if (animLength > 0)
                    {
                        // Example: a 0.8 s clip with tweenEndTime 0.5 and tweenLength 0.4 gives
                        // speed 1, so half the clip plays during the tween.
                        animator.speed = (animLength * tween.tweenEndTime) / tweenLength;
                    }
                }
                else
                {
                    animator.speed = 1f;
                }
            }
        }
        else
        {
            distance = Vector3.Distance(tweenTarget.position, transform.position);
            // Without a motor, the entry's own duration is the length, and 0 makes the tween
            // finish in one frame.
            tweenLength = tween.tweenDuration;
        }

        tweenEaseType = tween.tweenEaseType;
        tweenFactor = 1f;

        // A zero length leaves tweenFactor 1, and t below is forced to 1, so the move completes on
        // the first frame.
        if (tweenLength > 0)
        {
            tweenFactor = tweenFactor / tweenLength;
        }

        tween.TriggerOnStart();

        while (tweening)
        {
            tweenProgress += Time.deltaTime;

            // Clamping keeps t at or below 1 so the lerp never overshoots the target.
            if (tweenProgress > tweenLength)
            {
                tweenProgress = tweenLength;
            }

            float t = tweenLength > 0 ? tweenProgress * tweenFactor : 1f;
            // The move is the lerped point minus the current position, so each frame steers back
            // onto the path from tweenStart. The target is read every frame, so a moving target is
            // followed.
            finalMoveVector = (Vector3.Lerp(tweenStart, tweenTarget.position, t) - transform.position);
            float yMultiplier = Utils.Ease(t, tweenEaseType);

            // Peak adds vertical lift of 1.5 times the ease value; other eases scale the vertical
            // part of the move; None leaves the move linear.
            if (tweenEaseType == EaseType.Peak)
            {
                finalMoveVector.y += yMultiplier * 1.5f;
            }
            else if (tweenEaseType != EaseType.None)
            {
                finalMoveVector.y *= yMultiplier;
            }

            if (controller != null)
            {
                controller.Move(finalMoveVector);
            }
            else
            {
                transform.position += finalMoveVector;
            }

            // Finishing goes through StopTween, which pops this entry and may chain to the next.
            if (tweenProgress >= tweenLength)
            {
                StopTween();
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Resets progress, stops coroutines, restores animator speed 1, passes the last move to the
    /// motor and fires the head's OnEnd. It then either clears the queue or pops the head and tries
    /// to chain. OnTweenEnd fires only when the queue ends empty.
    /// </summary>
    public void StopTween(bool stopAll = false)
    {
        tweening = false;
        tweenLength = 0;
        tweenProgress = 0;
        tweenFactor = 0;
        tweenStart = Vector3.zero;
        tweenTarget = null;
        tweening = false;

        StopAllCoroutines();

        if (animator != null)
        {
            animator.speed = 1f;
        }

        if (motor != null)
        {
            motor.finalMoveVector = finalMoveVector;
        }

        if (tweenQueue.Count > 0)
        {
            tweenQueue[0].TriggerOnEnd();
        }

        if (stopAll)
        {
            Clear();
        }
        else
        {
            Remove(0);
            // Inside Clear, clearing is set, so no next entry is started here.
            StartNextTween();
        }

        if (tweenQueue.Count == 0 && OnTweenEnd != null)
        {
            OnTweenEnd();
        }
    }

    public void StopTween(string name)
    {
        if (tweenQueue.Count > 0 && tweenQueue[0].tweenName == name)
        {
            StopTween(false);
        }
    }

    /// <summary>
    /// Only a head whose trigger is OnTweenEnded starts automatically; other entries wait for
    /// StartTween.
    /// </summary>
    public void StartNextTween()
    {
        if (!clearing && tweenQueue.Count > 0)
        {
            if (tweenQueue[0].tweenStartTrigger == TweenTrigger.OnTweenEnded)
            {
                StopAllCoroutines();
                StartCoroutine(Tween());
                return;
            }
        }
    }

    /// <summary>
    /// Only the head popped by StopTween returns to the pool; the other entries are dropped when
    /// the list is cleared.
    /// </summary>
    public void Clear()
    {
        clearing = true;

        if (tweening)
        {
            StopTween();
        }

        tweenQueue.Clear();
        clearing = false;
    }

    public Vector3 FindClosestTarget()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// While tweening, index 0 is the running entry and the ready one is index 1; when idle it is
    /// index 0. Example: tweening with queue [jump, slide] is ready for "slide" but not for "jump".
    /// </summary>
    public bool IsTweenReady(string tweenName = null)
    {
        int total = tweenQueue.Count;

        if (string.IsNullOrEmpty(tweenName))
        {
            if ((tweening && total > 1) || (!tweening && total > 0))
            {
                return true;
            }
        }
        else if(total > 0)
        {
            if ((!tweening && tweenQueue[0].tweenName == tweenName) ||
                (tweening && total > 1 && tweenQueue[1].tweenName == tweenName))
            {
                return true;
            }
        }

        return false;
    }

    public Tween GetNextTween()
    {
        int total = tweenQueue.Count;

        if (tweening && total > 1)
        {
            return tweenQueue[1];
        }
        else if (!tweening && total > 0)
        {
            return tweenQueue[0];
        }

        return null;
    }
}
