/*
 * Base class for touch buttons built on TouchScript gestures. A press shrinks the button and calls
 * OnPress. A release restores the size and calls OnRelease, but only if the touch never left the
 * button. releasedInsideButton carries that state between the three handlers, and PanHandler
 * clears it once the touch moves off. Subclasses override OnPress and OnRelease. Any override of
 * Awake, OnEnable or OnDisable must call the base version, which caches the gestures and manages
 * the subscriptions.
 */
using UnityEngine;
using System;
using System.Collections;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Hit;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(PressGesture))]
[RequireComponent(typeof(TransformGesture))]
[RequireComponent(typeof(ReleaseGesture))]
public class UIButton : UIItem {
	public bool scaleButtonOnPress = true;
	public float pressScale = 0.85f;
	public float scaleIncrement = 0.09f;
	
	private bool releasedInsideButton;
	private Transform trans;
	private Vector3 originalScale;
	
	private PressGesture press;
	private TransformGesture pan;
	private ReleaseGesture release;
	
	/// <summary>
	/// Holds the running scale animation so a press, release or drag-off can stop it before
	/// starting another. Two running at once would push the scale in opposite directions.
	/// </summary>
	private IEnumerator scaleButtonCoroutine;
	private bool isButtonDown = false;
	
	protected virtual void Awake () {
		trans = transform;
		originalScale = trans.localScale;

		press = GetComponent<PressGesture>();
		pan = GetComponent<TransformGesture>();
		release = GetComponent<ReleaseGesture>();
	}
	
	protected virtual void OnEnable () {
		// Restores the size in case the button was disabled mid-press or mid-animation.
		trans.localScale = originalScale;
		
		// Subscribing here and unsubscribing in OnDisable keeps each handler attached once per
		// enable.
		press.Pressed += PressedHandler;
		release.Released += ReleasedHandler;
		pan.Transformed += PanHandler;
	}
	
	protected virtual void OnDisable () {
		trans.localScale = originalScale;
		
		if (press != null) 
			press.Pressed -= PressedHandler;
		if (release != null) 
			release.Released -= ReleasedHandler;
		if (pan != null) 
			pan.Transformed -= PanHandler;
	}
	
	protected virtual void PressedHandler (object sender, EventArgs e) {
		releasedInsideButton = true;
		
		if (scaleButtonOnPress) {
			if (scaleButtonCoroutine != null) StopCoroutine(scaleButtonCoroutine);
			scaleButtonCoroutine = ScaleButton(pressScale);
			StartCoroutine(scaleButtonCoroutine);
		}
		
		isButtonDown = true;
		OnPress();
	}
	
	protected virtual void ReleasedHandler (object sender, EventArgs e) {
		if (releasedInsideButton) {
			if (scaleButtonOnPress) {
				if (scaleButtonCoroutine != null) StopCoroutine(scaleButtonCoroutine);
				// Restores using originalScale.x on every axis, so a non-uniform original scale
				// becomes uniform.
				scaleButtonCoroutine = ScaleButton(originalScale.x);
				StartCoroutine(scaleButtonCoroutine);
			}

			OnRelease();
			releasedInsideButton = false;

		} else if (Debug.isDebugBuild) {
			Debug.Log("RELEASED OUTSIDE");
		}
		
		// The down flag clears on every release, inside or outside.
		isButtonDown = false;
	}
	
	protected virtual void PanHandler (object sender, EventArgs e) {
		if (releasedInsideButton) {
			TouchHit hit;
			// If nothing is hit, or another transform is hit, the touch has left. The button grows
			// back, and the release skips OnRelease until the next press.
			if (!TouchManager.Instance.GetHitTarget(pan.ScreenPosition, out hit) || hit.Transform != pan.transform) {
				if (scaleButtonOnPress) {
					if (scaleButtonCoroutine != null) StopCoroutine(scaleButtonCoroutine);
					scaleButtonCoroutine = ScaleButton(originalScale.x);
					StartCoroutine(scaleButtonCoroutine);
				}
				
				releasedInsideButton = false;
			}
		}
	}
	
	protected IEnumerator ScaleButton (float scale) {
		// Steps by scaleIncrement each frame, comparing x only, then snaps all three axes to the
		// target. From 1 to 0.85 with 0.09 the steps are 1, 0.91 and 0.82, then the scale snaps to
		// 0.85.
		if (trans.localScale.x > scale) {
			while (trans.localScale.x > scale) {
				trans.localScale -= new Vector3(scaleIncrement, scaleIncrement, scaleIncrement);
				yield return null;
			}
		} else {
			while (trans.localScale.x < scale) {
				trans.localScale += new Vector3(scaleIncrement, scaleIncrement, scaleIncrement);
				yield return null;
			}
		}
		trans.localScale = new Vector3(scale, scale, scale);
	}

	protected virtual void OnRelease() {
		if (Debug.isDebugBuild) {
			Debug.Log("OnRelease must be overriden in the deriving class");
		}
	}
		
	protected virtual void OnPress() {
		if (Debug.isDebugBuild) {
			Debug.Log ("OnPress must be overriden in the deriving class");
		}
	}
}
