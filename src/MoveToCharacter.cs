/*
 * Pulls a pickup toward its character every frame until it is picked up. On the first frame it
 * switches the rigidbody to kinematic, and it plays a vacuum sound once if the character is tagged
 * Vacuum.
 */
using UnityEngine;

public class MoveToCharacter : MonoBehaviour {
	public Transform character;
	public PickupItem pickupItem;
	public PlaySound sfx;
	public Animation anim;
	public Vector3 startVelocity = Vector3.zero;
	private float t;
	private bool playing;
	protected Transform transform;
	[HideInInspector]
	public Rigidbody rigidbody;
	private GameObject characterGo;

	void Awake() {
		transform = gameObject.transform;
		rigidbody = gameObject.GetComponent<Rigidbody>();
		if (pickupItem == null) pickupItem = GetComponent<PickupItem>();
		if (sfx == null) sfx = GetComponentInChildren<PlaySound>();
		if (anim == null) anim = GetComponent<Animation>();
	}

	void OnEnable() {
		if (anim != null) anim.enabled = false;
		// character must be assigned before the component is enabled, since Reset clears it.
		characterGo = character.gameObject;
	}

	void Update() {
		if (pickupItem.wasPickedUp) Reset();
		else {
			if (!playing && character.CompareTag("Vacuum") && sfx != null){
				sfx.PlayRandom("Vacuum");
				playing = true;
			}
			if (rigidbody.isKinematic) {
				// If the character is inactive, the component disables itself but still moves for
				// this frame.
				if (!characterGo.activeSelf) enabled = false;
				t += Time.deltaTime;
				// The squared factor speeds up the pull. At 0.5 seconds it is 0.25, and from 1
				// second on Lerp clamps it to 1, so the object lands one unit in front of the
				// character. startVelocity is added to the position every frame before the blend.
				transform.position= Vector3.Lerp(transform.position + startVelocity, character.position + character.forward, t*t);
			}
			else rigidbody.isKinematic = true;
		}
	}

	public void Reset() {
		t = 0.0f;
		playing = false;
		character = null;
		enabled = false;
	}
}
