/*
 * Roll obstacle built on PushOutTrigger that handles the player in OnTriggerStay and overrides
 * OnTriggerEnter to do nothing. A grounded or invulnerable player starts a 0.375 s pushOut tween
 * and sets rollActive, and the player lies down on the next landing. The tween's start callback
 * disables the wall collider and arms a feet weapon. While no pushout is under way, speed power
 * pushes straight to the target, and invulnerability rolls through unless the player is jumping.
 * An active quick-vault animation makes the player jump. Enabling, respawning or ending a minigame
 * re-enables the wall collider.
 */
using UnityEngine;

public class RollTrigger : PushOutTrigger 
{

	public Collider theWallCollider;

	protected override void OnEnable()
	{
		base.OnEnable();

		theWallCollider.enabled = true;
		// base.OnEnable clears OnPassthrough through Reset, so the handler must be added after it.
		// The handler removes itself on its first call.
		OnPassthrough += HandleOnPassthrough;
	}

	protected override void OnRespawn()
	{
		base.OnRespawn ();
		theWallCollider.enabled = true;
	}

	protected override void OnMinigameEnd()
	{
		base.OnMinigameEnd ();
		theWallCollider.enabled = true;
	}

	public override void PushoutToTarget()
	{
		// Clears the roll state, its subscriptions and any pushOut tween before the base method
		// adds a new pushOut tween.
		ResetRoll();
		base.PushoutToTarget ();
	}

	protected override void OnTriggerEnter()
	{

	}

	void OnTriggerStay()
	{
		//	if have started a pushout, ignore
		if (!pushingOut && playerMotor.state.running && !playerMotor.state.syncMoveActive && !playerMotor.state.miniGameActive && !playerMotor.state.dead)
		{
			if (!triggered)
			{
				if (playerMotor.state.invulnerable || playerMotor.controller.isGrounded)
				{
					if (playerMotor.powerUpper.IsPowerActive(ItemType.Shield))
					{
						// If the shield starts to deactivate mid-roll, OnShieldDeactivate makes
						// the player jump out. EndRoll and ResetRoll unsubscribe it.
						playerMotor.powerUpper.GetPowerUp(ItemType.Shield).OnStartToDeactivate += OnShieldDeactivate;
					}

					playerMotor.tweenManager.Add("pushOut", target, EaseType.Out, 0.375f, TweenTrigger.None, StartRoll, EndRoll,false);

					playerMotor.state.rollActive = true;

					playerMotor.OnLand += LieDown;

					triggered = true;
				}


			}

			if (!pushingOut)
			{
				if (playerMotor.powerUpper.IsPowerActive(ItemType.Speed))
				{
					PushoutToTarget();
				}
				else if (playerMotor.state.invulnerable)
				{
					if (playerMotor.state.jumping || playerMotor.state.jump)
					{
						ResetRoll();
					}
					else
					{
						theWallCollider.enabled = false;

						PushoutToTarget();

						playerMotor.SetAnimBool(HashIDs.roll, true);
					}
				}
				else if (playerMotor.animator.GetBool(HashIDs.quickVault) || playerMotor.animator.GetBool(HashIDs.quickerVault)) // jump to attempt a roll
				{
					// Marking pushingOut makes every later stay call skip all handling.
					playerMotor.state.jump = true;
					pushingOut = true;
				}
			}
		}
	}

	void OnShieldDeactivate()
	{
		playerMotor.powerUpper.GetPowerUp(ItemType.Shield).OnStartToDeactivate -= OnShieldDeactivate;

		pushingOut 				= true;
		playerMotor.Jump();
	}

	protected void HandleOnPassthrough( PushOutTrigger pushoutTrigger)
	{
		OnPassthrough -= HandleOnPassthrough;
		if (playerMotor.powerUpper.IsPowerActive(ItemType.Speed))
		{
			PushoutToTarget ();
		}
		else
		{
			pushingOut = false;
		}
	}

	public void StartRoll()
	{
		//	disable collider if rollin
		theWallCollider.enabled = false;
		// add weapone - clears weapon if already exists and starts new one
		playerMotor.EnableWeapon (new Vector3 (0, 0.4f, 1.0f), 0, WeaponType.Feet, 0);
	}

	public void EndRoll()
	{
		playerMotor.state.rollActive = false;
		playerMotor.SetAnimBool(HashIDs.roll, false);
		playerMotor.powerUpper.GetPowerUp(ItemType.Shield).OnStartToDeactivate -= OnShieldDeactivate;
	}

	public void LieDown()
	{
		// Animation is clumsy if we immediately set Lying (0.5f), so we tween to the ground instead
		playerMotor.OnLand -= LieDown;

		//	GROUND RELIGN
		playerMotor.LieDown(0.5f);
	}

	// called when we trigger snag but use speed instead
	public void ResetRoll ()
	{
		playerMotor.state.rollActive = false;

		playerMotor.powerUpper.GetPowerUp(ItemType.Shield).OnStartToDeactivate -= OnShieldDeactivate;
		playerMotor.OnLand -= LieDown;
		playerMotor.tweenManager.Remove("pushOut");
	}
}
