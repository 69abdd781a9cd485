using UnityEngine;
using System.Collections;

/// <summary>
/// Tap-to-escape challenge: the player is pulled toward a fail point while taps push failAmount
/// back down; reaching zero recovers with a speed boost, reaching one (or running out of time)
/// kills the player.
/// </summary>
public class StruggleMiniGame : MonoBehaviour
{
	public bool failAtDestinationPoint;
	public Transform destinationPoint;
	public float failTime;
	public float initFailAmount = 0.2f;
	public float failSpeed = 0.25f;
	public float recoverSpeed = 4f;
	public float recoverDuration = 1f;
	public string animStateName;
	public float failAmount;
	public bool disableCharacterController;
	public bool disableRun;
	public bool disableJump;
	public bool disableLaneChange;
	public bool disableDodgeDown;
	public bool disableShooting;
	public bool disableSyncMove;
	public Transform tapFx;
	public int tutorialId = -1;
	private bool tapFXInstanced;
	private int originalTutorialId;
	private CharacterMotor playerMotor;
	private Transform playerTrans;
	private PlayerState originalState;
	private Vector3 playerPos;
	private bool struggling;
	public System.Action<bool> OnRecover;
	public System.Action OnFail;
	public System.Action OnStruggle;
	public System.Action OnStruggleStart;

	private GameState gameState;

	void Awake()
	{
		gameState = Singlet<GameState>.Instance;
		playerMotor = gameState.playerMotor;
		playerTrans = playerMotor.transform;

		// Register Notifications
		NotificationCenter.DefaultCenter.AddObserver(this, "SpeedActive");
		NotificationCenter.DefaultCenter.AddObserver(this, "StopStruggle");
		// Kept so each struggle starts from the configured id, since the struggle itself may
		// increment tutorialId.
		originalTutorialId = tutorialId;
	}

	void OnDisable()
	{
		// Restores the player's state if the object is disabled mid-struggle, so the motor is not
		// left with inputs switched off.
		StopStruggle();
	}

	public void StartStruggle()
	{
		if (struggling == false)
		{
			StartCoroutine(Struggle());
		}
	}

	public void StopStruggle()
	{
		if (this.struggling == true)
		{
			if (failAtDestinationPoint == true && playerTrans != null)
			{
				// Snaps the player back to the start height above the destination point before
				// restoring state.
				playerTrans.position = playerPos;
			}
			struggling = false;
			// Passing false means an interrupted struggle never grants the speed power-up.
			Recover(false);
		}
	}

	IEnumerator Struggle()
	{
		struggling = true;

		if (playerMotor.state.syncMoveActive && disableSyncMove)
		{
			playerMotor.EndSyncMove(false);
		}

		// Player is under the effect of a power up
		if (playerMotor.powerUpper.IsSpeedActive() == true)
		{
			// A struggle cannot start while speed is active; the struggling flag set above is
			// cleared here.
			struggling = false;
			yield break;
		}
		
		// Trigger animation
		if (!string.IsNullOrEmpty(animStateName))
		{
			playerMotor.animator.SetBool(animStateName, true);
		}

		// Check the original state
		originalState = (PlayerState)playerMotor.state.Clone();

		// Set the state of the player
		playerMotor.state.jumping = !disableJump;
		playerMotor.state.running = !disableRun;
		playerMotor.state.runEnabled = !disableRun;
		playerMotor.state.jumpEnabled = !disableJump;
		playerMotor.state.laneChangeEnabled = !disableLaneChange;
		playerMotor.state.dodgeDownEnabled = !disableDodgeDown;
		playerMotor.state.shootingEnabled = !disableShooting;
		playerMotor.state.syncMoveEnabled = !disableSyncMove;

		// Initialize fail destinationPoint
		failAmount = 0f;
		playerPos = playerTrans.position;

		// Instantiate and initialize the FX
		if (tapFx != null)
		{
			if (!tapFXInstanced)
			{
				// Replaces the prefab reference with its instance on first use; later struggles
				// reuse that same instance.
				tapFx = (Transform)Instantiate(tapFx);
				tapFXInstanced = true;
				SpeedKickStarter skStarter = tapFx.GetComponent<SpeedKickStarter>();
				if (skStarter != null)
				{
					skStarter.struggle = this;
					skStarter.constrainTo = playerTrans;
				}
			}
			tapFx.gameObject.SetActive(true);
		}

		// Disable the character controller
		playerMotor.controller.enabled = !disableCharacterController;

		Vector3 failPointPos = playerPos;
		Vector3 initPos = playerPos;
		// Move the player to the fail point
		if (destinationPoint != null)
		{
			failPointPos = destinationPoint.position;
			// Start point sits initFailAmount of the way down toward the destination, e.g. 0.2
			// with a 10-unit drop starts 2 units below.
			initPos = new Vector3(failPointPos.x, playerPos.y + (failPointPos.y - playerPos.y) * initFailAmount, failPointPos.z);
			playerPos = new Vector3(failPointPos.x, playerPos.y, failPointPos.z);
			// Intro slide: failAmount runs 0 to 1 at recoverSpeed, so with 4 it takes about a
			// quarter second.
			while (failAmount < 1f)
			{
				if (struggling == false) // Interrupted
				{
					playerTrans.position = playerPos;
					yield break;
				}
				
				playerTrans.position = Vector3.Lerp(playerPos, initPos, failAmount);
				
				failAmount += recoverSpeed * Time.deltaTime;
				yield return null;
			}
		}
		// The real struggle begins already partly lost, by initFailAmount.
		failAmount = initFailAmount;

		NotificationCenter.DefaultCenter.AddObserver(this, "OnTap");

		// Trigger tutorial
		tutorialId = originalTutorialId;
        // The following tutorial id is used when starStreakLock is -1.
        if (gameState.starStreakLock == -1)
			tutorialId++;

		if(gameState.tutorial != null && tutorialId >= 0)
		{
			gameState.tutorial.Play(tutorialId);
		}

		// Get current time and setup the timer
		float failTimer = gameState.GetGameElapsedTime() + failTime;

		if (OnStruggleStart != null) OnStruggleStart();

		while (struggling == true)
		{
			// Check for fail condition
			if ((failAtDestinationPoint == true && failAmount == 1f) || (failTime > 0f && gameState.GetGameElapsedTime() > failTimer))
			{
				Fail();
				yield break;
			}
			else if (failAmount < 1f)
			{
				failAmount += failSpeed * Time.deltaTime;
			}
			else
			{
				failAmount = 1f;
			}

			// Move player towards the fail point
			if (destinationPoint != null)
			{
				playerTrans.position = Vector3.Lerp(playerPos, failPointPos, failAmount);
			}

			// Check for recover condition
			if (failAmount <= 0f)
			{
				Recover();
				yield break;
			}

			if (OnStruggle != null) OnStruggle();
			yield return null;
		}

		// Stuck is done
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");
		struggling = false;
	}

	void OnTap()
	{
		if (gameState.gamePaused)
			return;
		
		// Fight back
		if (failAmount > 0f)
		{
			// Each tap subtracts a frame's worth of recoverSpeed, so tapping faster recovers
			// faster.
			failAmount -= recoverSpeed * Time.deltaTime;
		}
		else
		{
			failAmount = 0f;
		}
		playerMotor.cameraShake.Shake(0.5f, 0.05f);
	}

	void Recover(bool activateSpeed = true)
	{
		// Check if pointer is still valid and the object has not been destoyed
		if (playerMotor != null)
		{
			// Enable the character controller
			playerMotor.controller.enabled = true;
			
			// Recover player state
			playerMotor.state = originalState;
			
			// Move the player backto the original path
			if(destinationPoint != null)
			{
				// Get current position of the player
				Vector3 playerCurrPos = playerTrans.position;
				// Only move the player if the player position is lower than the original position, currently this is only checked against the vertical position
				if(playerCurrPos.y < playerPos.y) 
				{	
					// CharacterController.Move(Vector3 pos) takes a relative position
					playerMotor.controller.Move(new Vector3(playerCurrPos.x, playerPos.y, playerCurrPos.z) - playerCurrPos);
				}
				// Clears residual motion left from being dragged toward the fail point.
				playerMotor.directionVector = Vector3.zero;
			}
			
			// Reset animation
			if (animStateName != null)
			{
				playerMotor.animator.SetBool(animStateName, false);
			}

			// Activate speed
			if (activateSpeed && playerMotor.powerUpper.IsPowerActive(ItemType.Speed) == false)
			{
				playerMotor.powerUpper.Activate(ItemType.Speed, recoverDuration, false);
				playerMotor.cameraShake.Shake(1f, 0.1f);
			}

			// Suspend tap input
			playerMotor.SuspendTap(0.5f);
		}

		// Reset original state
		struggling = false;
		originalState = null;

		// Succeed in tutorial
		if (gameState != null && gameState.tutorial != null && gameState.tutorialActive == true && tutorialId >= 0)
			gameState.tutorial.Succeed();

		// Remove FX
		if (tapFx != null)
			tapFx.gameObject.SetActive(false);

		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");
		if (OnRecover != null) OnRecover(activateSpeed);
	}

	void Fail()
	{
		// Enable the character controller
		playerMotor.controller.enabled = true;

		// Recover player state
		playerMotor.state = originalState;
		// Ensure the reference is set to null
		originalState = null;

		// Reset animation
		if (animStateName != null)
		{
			playerMotor.animator.SetBool(animStateName, false);
		}

		// Fail tutorial
		if (gameState.tutorialActive == true && tutorialId >= 0)
			gameState.tutorial.Fail();

		playerMotor.cameraShake.Shake(2f, 0.1f);
		// The death cause is reported as the root object's name of this trigger.
		playerMotor.PlayerDead(transform.GetComponent<Collider>().transform.root.name);
		if (tapFx != null)
			tapFx.gameObject.SetActive(false);

		// Stats
		gameState.playStats.struggleFailed ++;
		
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");

		// Execute fail action
		struggling = false;
		playerMotor.SuspendTap(0.5f);
		if(OnFail != null) OnFail();
	}

	private void SpeedActive()
	{
		StopStruggle();
	}
}
