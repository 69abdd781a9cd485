/*
 * Plays a results window. Enabling it resets every stat display and starts AnimateMenu, which
 * shows the stars-collected object and waits one frame plus its animation length and the interval.
 * CountStats then counts each stat up in turn, pausing for interval between stats. Any touch
 * clears animateValues, which skips the remaining waits and sets the remaining stats at once.
 */
using UnityEngine;
using System.Collections;

public class UIEndlessLevel : MonoBehaviour, IUIWindowAnimator {
	public GameObject starsCollected;
	public PlayStatDisplay[] stats;
	public float statCountDuration = 1.0f;

	public float interval = 0.5f;
	
	bool animateValues = true;
	
	void OnEnable() {
		animateValues = true;
		if (starsCollected != null) { starsCollected.SetActive(false); }
		foreach (PlayStatDisplay stat in stats) {
			stat.isDone = false;
			stat.text.text = null;
			stat.startVal = 0;
			stat.inSecondsPerThousand = 0.0f;
		}
		
		StartCoroutine(AnimateMenu());
	}
	
	void Update() {
		if (animateValues) {
			if (Input.touchCount > 0) {
				animateValues = false;
			}	
		}
	}
	
	public IEnumerator AnimateMenu() {
		Animator starsCollectedAnimator = null;
		if (starsCollected != null) {
			starsCollected.SetActive(true);
			starsCollectedAnimator = starsCollected.GetComponent<Animator>();
			starsCollectedAnimator.SetTrigger(HashIDs.reset);
		}
		
		// When a touch has already cleared animateValues, the stats start counting without waiting
		// for the stars animation.
		if (animateValues) {
			yield return null;
			
			if (starsCollectedAnimator != null) {
				yield return Yielders.Get(starsCollectedAnimator.GetCurrentAnimatorStateInfo(0).length + interval);
			}
		}
		
		StartCoroutine(CountStats());
	}
	
	public IEnumerator CountStats() {
		foreach (PlayStatDisplay statDisplay in stats) {
			if (animateValues) {
				statDisplay.SetValue(statCountDuration);
				
				// After a touch, StopSetValue is called and the loop repeats without yielding
				// until the display reports done.
				while (!statDisplay.isDone) {
					if (animateValues) {
						yield return null;	
					} else {
						statDisplay.StopSetValue();
					}
				}
				
				if (animateValues) {
					yield return Yielders.Get(interval);
				}
			} else {
				// A duration of 0 sets the stat immediately.
				statDisplay.SetValue(0f);
			}
		}
	}
}
