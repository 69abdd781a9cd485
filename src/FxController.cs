/*
 * Starts and stops a set of particle systems together. Awake records each constant emission rate.
 * StopFX zeroes the rate multipliers, polls every 0.1 s until no particles remain, then
 * deactivates the object. PlayFX restores the recorded rates only when stopped, and since playing
 * starts true, it does nothing until StopFX has run.
 */
using UnityEngine;
using System.Collections;

public class FxController : MonoBehaviour {

	public ParticleSystem[] particleSystems;
	private ParticleSystem.EmissionModule[] em;
	private float[] rateConstants;
	private bool playing = true;
	
	void Awake () {
		em = new ParticleSystem.EmissionModule[particleSystems.Length];
		rateConstants = new float[particleSystems.Length];
		
		for (int i = 0; i < particleSystems.Length; i++) {
			em[i] = particleSystems[i].emission;
			rateConstants[i] = em[i].rateOverTime.constant;
		}
		
	}
	
	void OnDisable () {
		// Drops a pending auto-stop scheduled by PlayFX.
		CancelInvoke ();
		
	}
	
	public virtual void PlayFX (bool autoDeactivate = false)
	{
		if (!playing) {
			// Ends a StoppingFX still waiting, so it cannot deactivate the object after replay.
			StopAllCoroutines ();
			for (int i = 0; i < particleSystems.Length; i++) {
				// The multiplier is reset to the constant rate recorded in Awake, since StoppingFX
				// zeroed it.
				em [i].rateOverTimeMultiplier = rateConstants [i];
				// The stop is scheduled once per system in this loop, each using the first
				// system's duration.
				if(autoDeactivate)
					Invoke ("StopFX", particleSystems [0].main.duration);
			}
				
			playing = true;
		}
	}
	
	public virtual void StopFX () {
		if (playing) {
			StartCoroutine (StoppingFX ());
		}
	}
	
	protected virtual IEnumerator StoppingFX ()
	{
		playing = false;

		int particleCount = 0;
		for (int i = 0; i < particleSystems.Length; i++) {
			em [i].rateOverTimeMultiplier = 0f;
			particleCount += particleSystems [i].particleCount;
		}
		
		while (particleCount > 0) {
			yield return Yielders.Get (0.1f);
			particleCount = 0;
			for (int i = 0; i < particleSystems.Length; i++) {		
				particleCount += particleSystems [i].particleCount;
			}
		}	
		
		gameObject.SetActive (false);
	}
}
