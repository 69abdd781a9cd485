/*
 * Plays a footstep sound and dust burst when the animator's footstep float first reaches -1 (left
 * side) or 1 (right side). Each instance reacts only to the sides its flags enable.
 */
using UnityEngine;

public class FootStepsHandler : MonoBehaviour {

	public Animator animator;
	public bool leftSide;
	public bool rightSide;
	public string masterAudioSoundName = string.Empty;
	public ParticleSystem particlefx;
	
	private float lastState;
	private float currentState;
	protected Transform thisTransform;

	void Start () {
		thisTransform = transform;

		if (particlefx == null)
			particlefx = GetComponent<ParticleSystem> ();

		// With no animator the component disables itself, so LateUpdate never reads a null
		// animator.
		if (animator == null)
			enabled = false;
	}
	
	void LateUpdate () {
		PlayRandom ();
	}

	public void PlayRandom () {
		currentState = animator.GetFloat (HashIDs.footstep);


		//play sound
		if (leftSide && currentState == -1 && lastState != -1) {
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform (masterAudioSoundName, thisTransform);
			//only play FX on left side
			if (particlefx != null) {
				// The emitter is moved to the foot's side before emitting.
				thisTransform.localPosition = new Vector3 (-0.2f, 0.05f, 0.2f);
				particlefx.Emit (5);
			}

		} else if (rightSide && currentState == 1 && lastState != 1) {
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform (masterAudioSoundName, thisTransform);
			//only play FX on right side
			if (particlefx != null) {
				thisTransform.localPosition = new Vector3 (0.2f, 0.05f, 0.2f);
				particlefx.Emit (5);
			}
		}

		// Keeping the previous value makes each step fire once when the value arrives, not on
		// every frame it stays at ±1.
		lastState = currentState;
	}
		
}
