/*
 * Forwards horizontal drags from the required TransformGesture to MenuCharacterManager,
 * subscribing to the gesture events while enabled and unsubscribing when disabled.
 */
using System;
using UnityEngine;
using TouchScript.Gestures;

[RequireComponent(typeof(TransformGesture))]
public class UIPanCharacters : MonoBehaviour {

	public MenuCharacterManager characterManager;

	TransformGesture panGesture;

	void Awake() {
		panGesture = GetComponent<TransformGesture>();
	}
	
	void OnPan(object sender, EventArgs e) {
		if (!Singlet<GameState>.Instance.levelingUp && PreviewLabs.PlayerPrefs.GetBool("introPlayed")) {
			// The x delta is negated, so dragging right pans by a negative amount; drags are
			// ignored while leveling up or before "introPlayed" is set.
			characterManager.PanCharacters(-(sender as TransformGesture).DeltaPosition.x);
		}
	}

	void OnPanEnd(object sender, EventArgs e) {
		// The end of a pan is forwarded without those checks.
		characterManager.StopPanning();
	}

	void OnEnable() {
		panGesture.Transformed += OnPan;
		panGesture.TransformCompleted += OnPanEnd;
	}

	void OnDisable() {
		if (panGesture != null) {
			panGesture.Transformed -= OnPan;
			panGesture.TransformCompleted -= OnPanEnd;
		}
	}

}
