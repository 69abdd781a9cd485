/*
 * Hands out shared yield instructions so coroutines can reuse the same objects instead of
 * allocating new ones. Each distinct duration gets one cached WaitForSeconds, created on first
 * request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    private static Dictionary<float,WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>(100, new FloatComparer());
    private static WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();
    private static WaitForFixedUpdate _fixedUpdate = new WaitForFixedUpdate();

    private class FloatComparer : IEqualityComparer<float>
    {
        bool IEqualityComparer<float>.Equals(float x, float y)
        {
            // Keys match only on exact float equality, so 0.1f and a nearly equal value are cached
            // separately.
            return x == y;
        }

        int IEqualityComparer<float>.GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }

    public static WaitForEndOfFrame EndOfFrame { get { return _endOfFrame; } }

    public static WaitForFixedUpdate FixedUpdate { get { return _fixedUpdate; } }

    public static WaitForSeconds Get(float seconds)
    {
        WaitForSeconds wfs;
        // The first call for a duration adds it; every later call with the same value returns that
        // same instance to all callers.
        if( !_timeInterval.TryGetValue(seconds, out wfs) )
            _timeInterval.Add(seconds, wfs = new WaitForSeconds(seconds));
        return wfs;
    }
}
