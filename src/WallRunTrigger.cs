using UnityEngine;
using System.Collections;

/// <summary>
/// Starts a wall run in the given lane; only the Enter type does anything at present.
/// </summary>
public class WallRunTrigger : MonoBehaviour
{
	public enum WallRunTriggerType
	{
		Enter,
		WallRun,
		WallToWall,
		Exit
	}
	
	public Transform[] targetPoints;
	public WallRunTriggerType triggerType;
	public Lane lane;
	public WallRunModule wallRunModule;

	private bool triggered = false;
	private CharacterMotor playerMotor;

	void Start()
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;
		
		if (wallRunModule == null)
			wallRunModule = base.transform.root.GetComponent<WallRunModule>();

		// Register Notifications
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
	}

	void OnEnable()
	{
		triggered = false;
	}
	
	void OnRespawn()
	{
		triggered = false;
	}

	void OnTriggerStay()
	{
		// Check if the trigger has already been activated, or if wallRun is off
		if (triggered || !playerMotor.state.wallRunEnabled)
			return;

		// Check if player is struggling against the wind
		if (playerMotor.state.strugglingWind)
			return;

		// Check if player is colliding with speed item
		if (playerMotor.collidingWithSpeedGround) {
			return;
		}

		// Check what kind of trigger it is
		switch (triggerType)
		{
			case WallRunTriggerType.Enter:
				// Fires when in the trigger's lane, already wall running on either side, or when
				// the module's gate is not Large.
				if (playerMotor.currentLane == (int)lane || playerMotor.animator.GetBool(HashIDs.wallRunLeft) || playerMotor.animator.GetBool(HashIDs.wallRunRight) || wallRunModule.gateActive != WallRunModule.GateType.Large)
				{
					if (UnityEngine.Debug.isDebugBuild) Debug.Log ("Queue Wall Run");
					if(playerMotor.state.syncMoveJustEnded)
					{
						// Right after a sync move, the extra flag allows a wall run even when
						// neither jumping nor wall running is set.
						playerMotor.StartWallRun(lane, targetPoints, true); // Call Start Wall Run with extra paramter, allowing wallRunning when both the jumping and wallRunning are false
					}
					else
					{
						playerMotor.StartWallRun(lane, targetPoints); // Call Start Wall Run
					}
					triggered = true;
				}
				break;
		}
	}
}
