using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the points of one module path and keeps the previous and most recently loaded transform
/// arrays so callers can see what changed.
/// </summary>
public class PointSet {
    /// <summary>
    /// All transforms for the currently loaded module
    /// </summary>
    Transform[] pointTransforms = null;

    /// <summary>
    /// All points for the currently loaded module
    /// </summary>
    Point[] points = null;

    /// <summary>
    /// All transforms from the most recently loaded module
    /// </summary>
    Transform[] lastLoadedPoints = null;

    /// <summary>
    /// All transforms from the most recently unloaded module
    /// </summary>
    Transform[] lastUnloadedPoints = null;

    public int Count {
        get {
            if (pointTransforms == null) {
                return 0;
            } else {
                return pointTransforms.Length;
            }
        }
    }

    public int LastLoadedCount {
        get {
            // Throws after Clear or ClearLastLoaded, because lastLoadedPoints is then null.
            return lastLoadedPoints.Length;
        }
    }

    public int LastUnloadedCount {
        get {
            // lastUnloadedPoints is null until the first Clear, so this throws before then.
            return lastUnloadedPoints.Length;
        }
    }

    public PointSet(List<Transform> pts) {
        // Copies the list, so later edits to pts do not affect this set; the array constructor
        // keeps the caller's array instead.
        pointTransforms = pts.ToArray();
        this.lastLoadedPoints = pointTransforms;
		this.lastUnloadedPoints = null;
        PopulatePoints();
    }

    public PointSet(Transform[] pts) {
        pointTransforms = pts;
        this.lastLoadedPoints = pts;
        PopulatePoints();
    }

    public void Clear() {
        // The current transforms become the last unloaded set before everything else is dropped,
        // so GetLastUnloaded still works after clearing.
        this.lastUnloadedPoints = pointTransforms;
        
        pointTransforms = null;
		lastLoadedPoints = null;
        points = null;

    }

    public void ClearLastLoaded() {
        lastLoadedPoints = null;
    }

    public void Reset() {
        Clear();
    }

    /// <summary>
    /// Retrieves the transform of the point at the given index
    /// </summary>
    /// <returns></returns>
    public Transform GetPointTransform(int index) {
        // Negative indices clamp to the first point; indices past the end still throw.
        if (index < 0) {
            return pointTransforms[0];
        }
        return pointTransforms[index];
    }

    /// <summary>
    /// Returns the point located at the specified index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public Point GetPoint(int index) {
        return points[index];
    }

    /// <summary>
    /// Retrieves the last point
    /// </summary>
    /// <returns></returns>
    public Point GetLastPoint() {
        return GetPoint(points.Length - 1);
    }

    public Vector3 GetClosestPoint(Transform obj) {
        return GetClosestPoint(obj.position);
    }

    public Vector3 GetClosestPoint(Vector3 vector) {
        Vector3 closestPoint = Vector3.zero;
        // Points farther than 1000 units (squared distance 1e6) are never picked, and if none is
        // nearer the result is Vector3.zero.
        float distance = 1000000f;

        foreach(Transform t in pointTransforms) {
            float specificDistance = (t.position - vector).sqrMagnitude;
            if (specificDistance < distance) {
                distance = specificDistance;
                closestPoint = t.position;
            }
        }

        return closestPoint;
    }

    public bool IsPointLast(int index) {
        // Any index at or beyond the last point counts as last.
        if (index >= pointTransforms.Length - 1) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Retrieves all points
    /// </summary>
    /// <returns></returns>
    public Point[] GetPoints() {
        return points;
    }

    /// <summary>
    /// Retrieves all transforms
    /// </summary>
    /// <returns></returns>
    public Transform[] GetPointTransforms() {
        return pointTransforms;
    }

    /// <summary>
    /// Retrieves the last points loaded
    /// </summary>
    /// <returns></returns>
    public Transform[] GetLastLoaded() {
        return this.lastLoadedPoints;
    }

    public Transform[] GetLastUnloaded() {
        return this.lastUnloadedPoints;
    }

    /// <summary>
    /// Creates point components from each transform attached to a GameObject
    /// </summary>
    void PopulatePoints() {
        points = new Point[pointTransforms.Length];
        for (int i = 0; i < pointTransforms.Length; i++) {
            // Entry i is null when the transform carries no Point component, so callers of
            // GetPoint must check for null.
            points[i] = pointTransforms[i].GetComponent<Point>();
        }
    }

    /// <summary>
    /// Retrieve the index of the given point transform
    /// </summary>
    /// <returns></returns>
    public int GetIndexOf(Transform pointTrans) {
        for (int i = 0; i < pointTransforms.Length; i++) {
            if (pointTransforms[i] == pointTrans) {
                return i;
            }
        }

        // Returns -1 when the transform is not in this set.
        return -1;
    }

    public int GetIndexOf(Point point) {
        for (int i = 0; i < points.Length; i++) {
            if (points[i] == point) {
                return i;
            }
        }

        return -1;
    }
}
