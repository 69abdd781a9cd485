/*
 * Plays a star coin's falling and then floating animations when the attached PlayerDistanceTrigger
 * fires or the level ends, and then disables the distance trigger. OnEnable rewinds all animation
 * states and starts the fall at a random point within its first tenth. It also re-enables the
 * distance trigger and restores the dust emission rate cached in Awake, which a pickup sets to
 * zero.
 */
using UnityEngine;

[RequireComponent (typeof(PlayerDistanceTrigger))]
public class StarCoinFallAnimTrigger : MonoBehaviour 
{
	public Animation anim;
	public PlayerDistanceTrigger playerDistanceTrigger;

	public PickupItem pickupItem;
	public ParticleSystem dustFX;
	ParticleSystem.EmissionModule dustFXEmmiter;
	float dustFXRate;

	void Awake()
	{
		if (anim == null)
			anim = GetComponent<Animation>();

		// Emission is read only when a dust effect is assigned.
		if (dustFX != null)
		{
			dustFXEmmiter = dustFX.emission;
			dustFXRate = dustFXEmmiter.rateOverTimeMultiplier;
		}

		if (playerDistanceTrigger == null)
		{
			playerDistanceTrigger = GetComponent<PlayerDistanceTrigger>();
		}

		// The anonymous delegate is added once in Awake and never removed, so it stays attached
		// across enable cycles.
		playerDistanceTrigger.Triggered += delegate() {
			AnimateObject ();
		};

		if (dustFX != null) {
			pickupItem.PickedUp += delegate() {
				dustFXEmmiter.rateOverTimeMultiplier = 0f;
			};
		}

		NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
	}

	void AnimateObject()
	{
		anim.Play("starCoinFalling");
		anim.PlayQueued("starCoinFloat");

		playerDistanceTrigger.enabled = false;
	}

	void OnEnable()
	{
		playerDistanceTrigger.enabled = true;

		foreach (AnimationState state in anim)
		{
			state.normalizedTime = 0;
		}

		anim["starCoinFalling"].normalizedTime = Random.Range(0, 0.1f);

		// Restores emission to the rate recorded in Awake after a pickup set it to zero.
		if (dustFX != null)
			dustFXEmmiter.rateOverTimeMultiplier = dustFXRate;
	}

	void OnLevelEnd()
	{
		AnimateObject();
	}

}
