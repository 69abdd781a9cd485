using UnityEngine;

public class JumpFancyTrigger : MonoBehaviour 
{
	public CharacterMotor	playerMotor;

	bool started;
	// Use this for initialization
	void Start () 
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;
	}
	
	void OnEnable()
	{
		started = false;
	}

	void OnTriggerEnter()
	{
		// Can turn on only once per enable; it is skipped entirely while a sync move animation is
		// active.
		if(!started)
		{
			// turn jumpFancy if there isn't a syncMove anim going
			if(!playerMotor.state.syncMoveActive)
			{
				playerMotor.state.jumpFancyActive = true;
				started = true;
			}
		}
	}

	void OnTriggerExit()
	{
		// Cleared on any exit, even if this trigger never turned it on.
		playerMotor.state.jumpFancyActive = false;
	}
}
