/*
 * Drops a chain of falling crystal sets in the player's lane, one after another, when the trigger
 * is entered. Awake creates count copies of the crystalSet prefab as children. Activate moves each
 * copy to the player's lane offset, spaces it by player speed, releases it and waits
 * releaseInterval before the next one. A static counter shared by all instances caps how many
 * chains run at once. A chain started while the player is in lane 0 blocks canActivate for 1.25
 * seconds, then AllowActivate subscribes Deactivate to OnActivate, which each later Activate
 * invokes.
 */
using System.Collections;
using UnityEngine;

public class CrystalChainTrigger : ObstacleTrigger
{
	public static int maximumInstancesOnScreen = 2;

	public  FallingCrystalSet crystalSet;
	public  int               count = 10;
	public  float             releaseInterval = 0.1f;
	public  float             startOffset;
	public  float             forwardOffset;
	public  bool              usePlayerSpeed = true;
	[HideInInspector]
	public  int               currentLane;

	public static int instancesOnScreen;

	private FallingCrystalSet[]    crystalSets;
	private float                  xOffset;
	private CameraShake camShake;
	private Obstacle    obstacle;
	private bool        onScreen;

	protected override void Awake() {
		if (crystalSet != null) {
			camShake    = Camera.main.GetComponent<CameraShake>();
			crystalSets = new FallingCrystalSet[count];

			var       parent = transform;
			for (int i       = 0; i < count; i++) {
				crystalSets[i] = Instantiate(crystalSet);
				crystalSets[i].transform.SetParent(parent, false);
				crystalSets[i].camShake = camShake;
			}
		}

		if (obstacle == null) {
			obstacle = GetComponentInParent<Obstacle>();
		}
		obstacle.OnInit  += HandleOnInit;

		playerMotor = Singlet<GameState>.Instance.playerMotor;
	}

	void OnEnable() {
		triggered = false;
	}

	void OnTriggerEnter() {
		if (!triggered && canActivate && instancesOnScreen < maximumInstancesOnScreen) {
			StartCoroutine(Activate());
			triggered = true;
		}
	}

	void OnDisable() {
		// A pending AllowActivate is run at once, so the canActivate value and subscription it
		// sets are not lost when the invoke is cancelled.
		if (IsInvoking("AllowActivate")) {
			CancelInvoke();
			AllowActivate();
		}
		// Reverses an interrupted Activate so the static counter is not left raised.
		if (onScreen) {
			if (currentLane == 0) {
				OnActivate -= Deactivate;
				canActivate = true;
			}
			instancesOnScreen--;
			onScreen = false;
		}
	}

	IEnumerator Activate() {
		currentLane = playerMotor.currentLane;
		// Offsets the crystals from the obstacle's lane to the player's lane: with player lane 1,
		// obstacle lane 0 and laneWidth 2.5, xOffset is 2.5.
		xOffset     = (currentLane - (int)obstacle.lane) * playerMotor.laneWidth;

		instancesOnScreen++;
		onScreen = true;

		if (OnActivate != null) OnActivate();

		if (currentLane == 0) {
			canActivate = false;
			Invoke("AllowActivate", 1.25f);
		}

		// Holds the player's speed at the previous release; if the player has sped up since then,
		// the chain ends early outside a playing tutorial and cancels any pending invokes of a
		// MultiLaneTutorialTrigger on this object.
		float speed = playerMotor.speed;

		for (int i = 0; i < crystalSets.Length; i++) {
			if (usePlayerSpeed) {
				if (speed > playerMotor.speed && !(Singlet<GameState>.Instance.tutorial != null && Singlet<GameState>.Instance.tutorial.playing)) {
					MultiLaneTutorialTrigger tutorialTrigger = GetComponent<MultiLaneTutorialTrigger>();
					if (tutorialTrigger != null) tutorialTrigger.CancelInvoke();
					break;
				}
				// Spacing comes from the current speed: speed 20, count 10, releaseInterval 0.1
				// and startOffset 5 give diff 15 and forwardOffset 15 × 1.75 / 10 = 2.625.
				float diff = playerMotor.speed * count * releaseInterval - startOffset;
				forwardOffset = diff * 1.75f / count;
			}
			crystalSets[i].transform.localPosition = new Vector3(xOffset, 0, startOffset + i * forwardOffset);
			crystalSets[i].Release();
			speed = playerMotor.speed;
			// The player's look-back plays together with the fourth release.
			if (i == 3) {
				playerMotor.PlayLookback((Lane)currentLane);
			}
			yield return Yielders.Get(releaseInterval);
		}

		// Unsubscribes only when AllowActivate has already run, matching the subscription it made.
		if (canActivate && currentLane == 0) OnActivate -= Deactivate;

		instancesOnScreen--;
		onScreen = false;
	}

	void HandleOnInit() {
		obstacle.transform.rotation = obstacle.parentModule.rotation;
	}

	void AllowActivate() {
		canActivate = true;
		OnActivate += Deactivate;
	}

	public void Deactivate() {
		if (currentLane == 0 && canActivate) OnActivate -= Deactivate;
		StopAllCoroutines();
		if (onScreen) instancesOnScreen--;
		onScreen = false;
	}
}
