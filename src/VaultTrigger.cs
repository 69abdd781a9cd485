/*
 * Queues a vault tween along targetPoint once while the grounded player stays inside; a
 * cancelVault trigger instead ends an active vault on entry. The tween turns on the feet weapon
 * when it starts and clears vertical movement when it ends. triggered resets on enable and
 * respawn.
 */
using UnityEngine;

public class VaultTrigger : MonoBehaviour
{
	public CharacterMotor playerMotor;
	public Transform[] targetPoint;
	public bool cancelVault;
	
	public float animContactTime = 1f;
	
	private bool triggered = false;
	
	void Start()
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;
		
		// Register Notifications
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
	}
	
	void OnEnable()
	{
		triggered = false;
	}
	
	void OnTriggerEnter()
	{
		if(triggered == true) return;

		if(cancelVault == true)
		{
			playerMotor.state.vaultActive = false;
			playerMotor.tweenManager.StopTween("vault");
			triggered = true;
		}
	}
	
	void OnTriggerStay()
	{
		// Trigger only once and only if vaulter is enabled
		if (triggered || cancelVault || !playerMotor.state.vaultEnabled || targetPoint == null || playerMotor.state.syncMoveActive) return;

		// Check if player is grounded
		if (!playerMotor.controller.isGrounded)
			return;
		
		playerMotor.state.vaultActive = true;

		if (playerMotor.state.wallRunActive)
		{
			// During a wall run the vault is inserted, and the tween at queue index 1 then waits
			// for a tween to end and restores the wall run through JumpToWall when it starts.
			playerMotor.tweenManager.Insert("vault", targetPoint, EaseType.Out, animContactTime, TweenTrigger.None, OnVaultStart, OnVaultEnd);
			if (playerMotor.tweenManager.tweenQueue.Count > 1) {
				playerMotor.tweenManager.tweenQueue[1].tweenStartTrigger = TweenTrigger.OnTweenEnded;
				playerMotor.tweenManager.tweenQueue[1].OnStart += JumpToWall;
			}
		} else {
			playerMotor.tweenManager.Add("vault", targetPoint, EaseType.Out, animContactTime, TweenTrigger.None, OnVaultStart, OnVaultEnd);
		}
		
		triggered = true;
	}
	
	public void OnVaultStart()
	{
		playerMotor.EnableWeapon(new Vector3(0, .4f, 1), 0, WeaponType.Feet, 0.5f);
	}

	void OnVaultEnd()
	{
		ResetVerticalMovement();
	}

	void ResetVerticalMovement()
	{
		// Keeps only the horizontal direction, so (2, 5, 1) becomes (2, 0, 1).
		Vector3 dir = playerMotor.directionVector;
		playerMotor.directionVector = new Vector3(dir.x, 0f, dir.z);
		playerMotor.state.vaultActive = false;
	}
	
	void OnRespawn()
	{
		triggered = false;
	}

	private void JumpToWall()
	{
        playerMotor.state.wallRunActive = true;
		playerMotor.animator.SetBool(HashIDs.jumping, true);
	}
}
