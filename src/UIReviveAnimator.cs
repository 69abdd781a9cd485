/*
 * Flies this object to a local destination while pulsing its scale, then destroys it and spawns a
 * splash effect. Awake keeps the object at scale one until Animate restores the authored scale.
 */
using UnityEngine;

public class UIReviveAnimator : MonoBehaviour {

	public Vector3 destination;
	public float scale = 2f;
	[HideInInspector]
	public Vector3 startScale;

	void Awake() {
		startScale = transform.localScale;
		transform.localScale = Vector3.one;
	}

	void OnDisable() {
		CancelInvoke();
	}

	public void Animate() {
		transform.localScale = startScale;
		LeanTween.moveLocal(gameObject, destination, 1f)
			.setEase(LeanTweenType.easeInCubic)
			.setDestroyOnComplete(true)
			.setOnComplete(PlayFx);
		// The scale pulses between startScale and startScale times scale, taking 0.5 s each way.
		LeanTween.scale(gameObject, startScale*scale, 0.5f)
			.setLoopPingPong();
	}

	public void Animate(float delay) {
		// Invoke calls the parameterless Animate by name after the delay; OnDisable cancels it if
		// it is still pending.
		Invoke("Animate", delay);
	}

	public void PlayFx() {

		GameObject fx = (GameObject)Instantiate(Resources.Load("FX/starSplashFX"), transform.position, Quaternion.identity);

		if (fx != null) {
			fx.layer = Layers.UI;
		}
		
	}
}
