/*
 * Sinking hazard that starts a struggle minigame and drains stars while it runs. The struggle
 * starts when a running, living player enters without speed or stomp power and with no shield or
 * sync move active. Minigame start, fail and recover handlers are attached in OnEnable and
 * detached in OnDisable. On start, stomp power ends the struggle at once. Otherwise DrainStars
 * releases stars at starDrainRate per second until none are left or fail or recover stops the
 * coroutines. OnRespawn re-arms the trigger.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(StruggleMiniGame))]
public class SinkTrigger : MonoBehaviour {

	public float starDrainRate = 2.0f;

	public StruggleMiniGame struggleMiniGame;
	
	public Obstacle obstacle;

	// internal handles
	CharacterMotor playerMotor;
	bool triggered;

	// internal handles
	PickupItemManager pickupItemManager;


	void Awake()
	{
		playerMotor = GameState.Instance.playerMotor;

		if (struggleMiniGame == null)
			struggleMiniGame =  GetComponent<StruggleMiniGame>();

		GameObject itemManObj = GameObject.FindGameObjectWithTag ("PickupItemManager");
		pickupItemManager = itemManObj.GetComponent<PickupItemManager> ();

		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
		NotificationCenter.DefaultCenter.AddObserver (this, "ShieldActive");
	}

	void OnEnable()
	{
		triggered = false;

		struggleMiniGame.OnStruggleStart += HandleOnStruggleStart;
		struggleMiniGame.OnFail += HandleOnFail;
		struggleMiniGame.OnRecover += HandleOnRecover;
	}

	void OnDisable()
	{
		struggleMiniGame.OnStruggleStart -= HandleOnStruggleStart;
		struggleMiniGame.OnFail -= HandleOnFail;
		struggleMiniGame.OnRecover -= HandleOnRecover;
	}

	void HandleOnRecover( bool arg = true )
	{
		if (Debug.isDebugBuild) Debug.Log ("Recover from Sink");
		StopAllCoroutines();

		playerMotor.state.sinking = false;

		if (Debug.isDebugBuild) Debug.Log ("SINKING STATE AFTER RECOVER: " + playerMotor.state.sinking);
	}

	void HandleOnFail()
	{
		if (Debug.isDebugBuild) Debug.Log ("Fail Sink");
		StopAllCoroutines ();
		playerMotor.state.sinking = false;
	}

	void HandleOnStruggleStart ()
	{
		if (Debug.isDebugBuild) Debug.Log ("Start Sink");

		if (playerMotor.powerUpper.IsPowerActive(ItemType.Stomp)){
			struggleMiniGame.StopStruggle ();
			playerMotor.state.sinking = false;
		}else{
			// Stops any earlier drain first so only one DrainStars coroutine runs at a time.
			StopAllCoroutines();
			StartCoroutine(DrainStars());
		}

	}

	void OnRespawn()
	{
		triggered = false;
	}

	void ShieldActive()
	{
		if(triggered && playerMotor.state.sinking){
			struggleMiniGame.StopStruggle ();
		}
	}

	IEnumerator DrainStars()
	{
		// For example, the default 2.0 gives one star every 0.5 s.
		float intervals = 1.0f / starDrainRate;
		int rate = 1;
		// The count is checked before each release, so with zero stars nothing is released and the
		// loop ends by itself.
		while (GameState.Instance.playStats.stars > 0)
		{
			WorldItem[] newItems = pickupItemManager.Release (transform.position + Vector3.up, rate);

			GameState.Instance.RemoveStar(rate);
			for (int i = 0; i < newItems.Length; i++)
			{
				newItems[i].transform.Rotate(new Vector3(0,Random.Range(0, 360),0));
				
				Animation anim = newItems[i].GetComponentInChildren<Animation>();
				
				if(anim != null)
				{
					anim.Play("starCoinPopOut");
				}
			}
			yield return Yielders.Get(intervals);
		}
	}

	void OnTriggerEnter( Collider other )
	{
		if (!triggered)
		{
			if (other.CompareTag("PlayerWeapon"))
			{
				WeaponTrigger weaponTrigger = other.GetComponent<WeaponTrigger>();

				if (weaponTrigger != null)
				{
					// A shield weapon arriving first spends the shield and consumes the trigger,
					// so the player passing through later starts no struggle.
					if (weaponTrigger.weaponType == WeaponType.Shield)
					{
						PowerUpShield shield = (PowerUpShield) playerMotor.powerUpper.GetPowerUp(ItemType.Shield);
						shield.Deactivate(true);

						triggered = true;

						return;
					}
				}
			}

			if (other.CompareTag("Player") && !playerMotor.state.dead && playerMotor.state.running)
			{
				//	now using struggle minigame instead of immediate death
				
				// if speed or stomp, ignore
				if (playerMotor.powerUpper.IsPowerActive(ItemType.Speed, ItemType.Stomp))
				{ }
				
				//	shield deactivates when hit sinking trigger
				else
				{
					// Order matters here: an active shield is spent first, then a sync move is
					// ended, and only when neither applies does sinking begin.
					PowerUpShield shield = (PowerUpShield) playerMotor.powerUpper.GetPowerUp(ItemType.Shield);
					if (shield.isActive)
						shield.Deactivate(true);
					
					//	end knockout trick if in sinking trigger
					else if (playerMotor.state.syncMoveActive)
						playerMotor.EndSyncMove();
					
					else	// start the minigame
					{

						if (Debug.isDebugBuild) Debug.Log ("STARTING Sinking");
						playerMotor.state.sinking = true;
						struggleMiniGame.StartStruggle();

					}
				}

				// This is set for every player entry, including the speed or stomp pass-through,
				// so the trigger acts once until it is enabled again or the player respawns.
				triggered = true;
			}
		}

	}

}
