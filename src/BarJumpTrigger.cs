/*
 * Starts and ends the player's bar-jump movement as the player passes through trigger volumes,
 * with each volume's role chosen by its flags. A jumpToBar volume starts a "barJump" tween along
 * targetPoint while a grounded player is inside it. An endBarJump volume removes that tween. A
 * landFromBar volume picks a landing animation and starts a "landFromBar" tween. A triggered flag
 * limits each volume to one action, and it is cleared on enable and in OnRespawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarJumpTrigger : MonoBehaviour
{
	public Transform[] targetPoint;
	public bool        jumpToBar;
	public bool        landFromBar;
	public bool        endBarJump;

	private CharacterMotor playerMotor;
	private bool           triggered;

	void Start() {
		playerMotor = Singlet<GameState>.Instance.playerMotor;
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
	}

	void OnEnable() {
		triggered = false;
	}

	void OnRespawn() {
		triggered = false;
	}

	void TurnOffBarJump() {
		playerMotor.state.barJumpActive = false;
	}

	/// <summary>
	/// Checked every physics step, so a jump can still start if the player becomes grounded while
	/// already inside; it is refused during a sync move or while barJumpEnabled is off.
	/// </summary>
	void OnTriggerStay() {
		if (triggered || !(playerMotor.state.barJumpEnabled && playerMotor.controller.isGrounded)
		    || playerMotor.state.syncMoveActive || !jumpToBar || targetPoint == null)
			return;

		playerMotor.state.vaultActive   = false;
		playerMotor.state.barJumpActive = true;
		playerMotor.tweenManager.Add("barJump", targetPoint, EaseType.Out, 1f, TweenTrigger.None, null, null, false);

		triggered = true;
	}

	void OnTriggerEnter() {
		if (triggered || !playerMotor.state.barJumpEnabled || (!endBarJump && !landFromBar)) 
			return;

		if (endBarJump) {
			playerMotor.state.barJumpActive = false;
			playerMotor.tweenManager.Remove("barJump");
			triggered = true;
		} else if (landFromBar && !playerMotor.state.syncMoveActive && targetPoint != null) {
			// Compares the player's height with this trigger's: below counts as landing short of
			// the edge, at or above as landing past the bar.
			if (playerMotor.transform.position.y < transform.position.y) {
				//player landed slightly off the edge
				playerMotor.animator.SetFloat(HashIDs.landFromBarType, Random.Range(0, 2));
				playerMotor.animator.SetTrigger(HashIDs.landFromBar);
				playerMotor.animator.SetBool(HashIDs.jumping, false);
			} else {
				//player landed well past bar after jumping off
				playerMotor.SetAnimFloat(HashIDs.jumpType, 1, true);
				playerMotor.animator.Play(HashIDs.navJump, 0, 0);
			}

			playerMotor.EnableWeapon(Vector3.zero, 0, WeaponType.Feet, 0);

			playerMotor.state.barJumpActive = false;
			playerMotor.tweenManager.Add("landFromBar", targetPoint, EaseType.In, 1f, TweenTrigger.None, null, null, true);
			triggered = true;
		}
	}
}
