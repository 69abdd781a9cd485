/*
 * Base obstacle trigger that caches the player motor in Awake and exposes a static activation
 * hook.
 */
using UnityEngine;

public class ObstacleTrigger : MonoBehaviour {

	public static System.Action OnActivate;
	public static bool canActivate = true;
	
	protected CharacterMotor playerMotor;

	protected bool triggered = false;

	protected virtual void Awake()
	{
		playerMotor = GameState.Instance.playerMotor;
	}

}
