/*
 * Scales a mask object between two vectors over time to make a screen transition, after first
 * stretching a cover object to the UI camera's world-space width and height. PlayTransition
 * cancels any running run and starts the AnimateScale coroutine, and StopTransition and Goto
 * cancel it too, so at most one run is active. Outside the main menu, the run waits until the
 * level is loaded and no interstitial ad is showing. It then applies an optional delay, eases the
 * scale while honouring pause, and fires OnStart, OnTransitionStart and OnEnd along the way. At
 * the end it may deactivate its own GameObject.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UICameraMask : MonoBehaviour {
	
	public GameObject cover, mask;
	public Camera uiCam;
	public bool isPlaying {get; protected set;}
	
	public float delay, duration = 1.0f;
	public Vector3 start, end;
	public bool triggerOnEnable = true;
	public bool reverse;
	public bool hideWhenDone = true;

	public Action OnStart;
	public Action OnTransitionStart;
	public Action OnEnd;
	
	bool paused;
	
	void Awake() {
		// Only when no camera was assigned in the inspector, the object tagged UICamera is used
		// instead.
		if (uiCam == null) { uiCam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>(); }
	}
	
	void OnEnable() {
		if (triggerOnEnable) {
			PlayTransition();
		}
	}
	
	public void PlayTransition() {
		// StopAllCoroutines cancels every coroutine on this behaviour, so a replay restarts from
		// the beginning rather than running beside the old one.
		StopTransition();
		StartCoroutine(AnimateScale());
	}

	public void StopTransition() {
		StopAllCoroutines();
		isPlaying = false;
	}

	public void GoToStart() {
		Goto(0f);
	}

	public void GoToEnd() {
		Goto(1f);
	}

	public void Goto(float progress = 0f) {
		StopTransition();

		// progress is clamped to 0..1, and reverse swaps the endpoints, so Goto(0) with reverse
		// set shows end.
		if (!reverse) {
			mask.transform.localScale = Vector3.Lerp(start, end, Mathf.Clamp01(progress));	
		} else {
			mask.transform.localScale = Vector3.Lerp(end, start, Mathf.Clamp01(progress));	
		}
	}

	public void PauseTransition() {
		paused = true;
	}

	public void UnpauseTransition() {
		paused = false;
	}
	
	IEnumerator AnimateScale() {
		isPlaying = true;
		if (OnStart != null) { OnStart(); }
		
		cover.transform.localScale = new Vector3(ScreenSpace.GetWorldWidth(uiCam), ScreenSpace.GetWorldHeight(uiCam), 1f);
		if (Debug.isDebugBuild) {Debug.Log("UICameraMask AnimateScale - started");}
		
		// The wait applies only when the GameState singleton exists and the main menu is not
		// active.
		if (Singlet<GameState>.IsReady() && !Singlet<GameState>.Instance.mainMenuActive) {
			while (!Singlet<GameState>.Instance.levelLoaded || Singlet<AdsManager>.Instance.showingInterstitial) {
				yield return null;
			}
		}
		
		if (Debug.isDebugBuild) {Debug.Log("UICameraMask AnimateScale - level loaded");}
		
		Transform trans = mask.transform;
		float t = 0;
		if (!reverse) {
			trans.localScale = start;
		} else {
			trans.localScale = end;	
		}
		
		if (delay > 0) {
			yield return Yielders.Get(delay);
		}
		
		if (Debug.isDebugBuild) {Debug.Log("UICameraMask AnimateScale - starting transition - paused: " + paused);}
		
		if (OnTransitionStart != null) { OnTransitionStart(); }
		
		
		if (Debug.isDebugBuild) {Debug.Log("UICameraMask AnimateScale - start: " + start + " end: " + end + " t: " + t + " reverse: " + reverse);}
		
		while (t < 1) {
			// While paused, t does not advance, so the transition resumes where it stopped.
			while (paused) {
				if (Debug.isDebugBuild) {Debug.Log("UICameraMask AnimateScale - in loop - paused");}
				yield return null;
			}
			
			if (!reverse) {
				trans.localScale = Vector3.Lerp(start, end, t);	
			} else {
				trans.localScale = Vector3.Lerp(end, start, t);
			}
			// Each frame's delta is clamped to at least 0.01667 and at most Time.maximumDeltaTime,
			// then divided by duration. With duration 1 at 30 fps (delta 0.033), this takes about
			// 30 frames. At 120 fps (delta 0.008), the clamp raises each step to 0.01667, so it
			// takes about 60 frames, or roughly 0.5 s.
			t += Mathf.Clamp(Time.deltaTime, 0.01667f, Time.maximumDeltaTime) / duration;
			yield return null;
		}
		
		// The last lerp runs with t below 1, so the scale is snapped exactly to the final
		// endpoint.
		if (!reverse) {
			trans.localScale = end;	
		} else {
			trans.localScale = start;
		}
		
		yield return null;
		
		isPlaying = false;
		if (OnEnd != null) { OnEnd(); }
		
		if (Debug.isDebugBuild) {Debug.Log("UICameraMask AnimateScale - Ended");}
		// If OnEnd started a new transition, isPlaying is true again and the object stays active.
		if (hideWhenDone && !isPlaying) {
			gameObject.SetActive(false);
		}
	}
}
