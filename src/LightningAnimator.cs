/*
 * Makes lightning by flashing the scene fog in a coroutine that loops while lightningActive is
 * set. Each cycle waits a random time, may post OnLightning (which LightningStrike listens for),
 * and then brightens the fog along one of three randomly chosen curves for a random duration.
 * After each flash the fog goes back to its color from before the flash.
 */
using System;
using System.Collections;
using UnityEngine;
using DarkTonic.MasterAudio;

public class LightningAnimator : MonoBehaviour {
	public bool lightningActive;
	public Vector2 frequencyMinMax;
	public Vector2 duration;
	public bool strikeObjects;
	public AnimationCurve fogAnim1 = AnimationCurve.Linear(1.0f, 1.0f, 0.0f, 0.0f);
	public AnimationCurve fogAnim2 = AnimationCurve.Linear(1.0f, 1.0f, 0.0f, 0.0f);
	public AnimationCurve fogAnim3 = AnimationCurve.Linear(1.0f, 1.0f, 0.0f, 0.0f);
	private Color originalFogColor;
	private AnimationCurve[] fogAnims;


	void Start () {
		originalFogColor = RenderSettings.fogColor;
		fogAnims = new AnimationCurve[3] {fogAnim1, fogAnim2, fogAnim3};
		StartCoroutine(GenerateLightning());
	}
	
	private IEnumerator GenerateLightning() {
		float timePassed;
		float value = 0;
		while (lightningActive) {
			timePassed = 0.0f;
			int randAnim = UnityEngine.Random.Range(0, fogAnims.Length);
			float randDuration = UnityEngine.Random.Range(duration.x, duration.y);
			float waitTime = UnityEngine.Random.Range(frequencyMinMax.x, frequencyMinMax.y);
			yield return Yielders.Get(waitTime);
			if (strikeObjects) NotificationCenter.DefaultCenter.PostNotification(this, "OnLightning");
			// store current fog color here if biomes are changing fog
			originalFogColor = RenderSettings.fogColor;
			while (timePassed < randDuration) {
				value = fogAnims[randAnim].Evaluate(timePassed);
				// The same curve value is added to each channel, and alpha becomes 1. With the
				// default curve at 0.5 seconds, fog (0.2, 0.2, 0.3) becomes (0.7, 0.7, 0.8).
				RenderSettings.fogColor = new Color(originalFogColor.r + value, originalFogColor.g + value, originalFogColor.b + value);
				timePassed += Time.deltaTime;
				yield return Yielders.FixedUpdate;
				// A thunder sound plays at random volume on every fixed step of the flash.
				MasterAudio.PlaySoundAndForget("thunderBG", UnityEngine.Random.Range(0.25f, 1));
			}
			RenderSettings.fogColor = originalFogColor;
		}
	}

	/// <summary>
	/// This starts another lightning loop alongside any loop that is already running.
	/// </summary>
	public void Stike() {
		StartCoroutine(GenerateLightning());
	}
}
