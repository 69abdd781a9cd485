/*
 * Draws a trail of the current swipe with the attached LineRenderer. On each LateUpdate while the
 * SwipeGesture is Began or Changed, the gesture's screen position becomes a world point and is
 * queued, and the whole queue is copied into the renderer's positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(SwipeGesture))]
public class DrawSwipePath : MonoBehaviour {    
	private LineRenderer lineRenderer;
	private SwipeGesture swipeGesture;
	/// <summary>
	/// Holds at most pointCount points: enqueuing the 21st drops the oldest, so the line shows only
	/// the latest 20.
	/// </summary>
	private Queue<Vector3> points = new Queue<Vector3>();
	private Gesture.GestureState prevState;
	private int pointCount = 20;

	void Start() {
		lineRenderer = this.GetComponent<LineRenderer>();
		swipeGesture = this.GetComponent<SwipeGesture>();		
	}

	void LateUpdate () {
		if (this.prevState != this.swipeGesture.State) {
			Debug.Log(this.swipeGesture.State.ToString());
			this.prevState = this.swipeGesture.State;
		}
		if (this.swipeGesture.State == Gesture.GestureState.Changed || this.swipeGesture.State == Gesture.GestureState.Began) {
			Debug.Log(this.swipeGesture.ScreenPosition);
			this.points.Enqueue(Camera.main.ScreenToWorldPoint(this.swipeGesture.ScreenPosition));
			if (this.points.Count > this.pointCount) {
				this.points.Dequeue();
			}
			this.lineRenderer.positionCount = this.points.Count;
			int i = 0;
			foreach (Vector3 p in this.points) {
				this.lineRenderer.SetPosition(i, p);
				i++;
			}
		}
	}
}
