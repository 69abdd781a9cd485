/*
 * Serializable holder for four edge values: left, right, top, bottom.
 */
using System;
using UnityEngine;

[Serializable]
public class Border {
    public float left;
    public float right;
    public float top;
    public float bottom;
}
