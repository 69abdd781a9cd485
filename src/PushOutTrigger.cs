using UnityEngine;

/// <summary>
/// Decides on entry whether the player breaks through by being pushed out, dies against a wall, or
/// passes through.
/// </summary>
public class PushOutTrigger : MonoBehaviour {

	public bool actAsWall = true;

	public System.Action<PushOutTrigger> OnPassthrough;
	public System.Action<PushOutTrigger> OnPushout;

	protected bool triggered = false;

	protected bool pushingOut = false;

	protected CharacterMotor playerMotor;

	// args
	public PushOutType pushOutType;
	public bool onlyWhenPoweredup;
	public bool deactivateShield;
	public bool disableOnEnter;

	//	used when pushout type set to 'Target'
	public Transform[] target;

	//	used when pushout type set to 'SpecifiedLane'
	public Lane lane;

	protected virtual void Awake()
	{
		playerMotor = GameState.Instance.playerMotor;

		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnMinigameEnd");
	}

	protected virtual void OnEnable()
	{
		Reset ();
	}

	/// <summary>
	/// Clears the callbacks as well, so subscribers must re-subscribe after each enable, respawn or
	/// minigame end.
	/// </summary>
	protected virtual void Reset()
	{
		OnPassthrough = null;
		OnPushout = null;

		pushingOut = false;	
		triggered = false;
	}

	protected virtual void OnRespawn()
	{
		Reset ();
	}

	protected virtual void OnMinigameEnd()
	{
		Reset ();
	}

	protected virtual void OnTriggerEnter()
	{
		if (!triggered && !playerMotor.state.dead && playerMotor.state.running)
		{
			// check if player can break through
			if (!onlyWhenPoweredup || playerMotor.state.invulnerable || playerMotor.powerUpper.IsPowerActive(ItemType.Shield, ItemType.Speed))
			{
				switch(pushOutType)
				{
					case PushOutType.Jump:		
						playerMotor.JumpWhenGrounded();
						break;
					
					case PushOutType.Slide:
						playerMotor.DodgeDown();
						pushingOut = true;
						break;

					case PushOutType.PreviousLane:
						// if prev/current lane are adjacent, bump loader back into it's direction
						if (Mathf.Abs(playerMotor.currentLane - playerMotor.previousLane) == 1)
							playerMotor.SideBump ();
						
						else // loader went two lanes, bump back to the center
							playerMotor.SideBump (Lane.Center);

						pushingOut = true;
						break;

					case PushOutType.SpecifiedLane:	
						playerMotor.SideBump (lane);
						pushingOut = true;
						break;

					case PushOutType.Target:	
						if (target != null && target.Length > 0)
							PushoutToTarget ();
						else
							playerMotor.PlayerDead (transform.root.name);
						break;

					case PushOutType.Up:
						playerMotor.PushUp ();
						pushingOut = true;
						break;
					default:	
						playerMotor.PlayerDead (transform.root.name);
						break;
				}

				if (OnPushout != null)
					OnPushout(this);
			}
			
			//	Player is no match for this obstacle - doesn't have required powetups, isn't running and didn't jump 
			else 
			{
				if (actAsWall)
				{
					playerMotor.PlayerDead(GetComponent<Collider>().transform.root.name);
				}
				else if(OnPassthrough != null)
				{
					OnPassthrough(this);
				}
			}

			// Without disableOnEnter, the trigger can fire again on later contacts.
			if (disableOnEnter)
				triggered = true;
		}
	}

	public virtual void PushoutToTarget()
	{
		//	Push player out to target location/rotation
		pushingOut = true;
		playerMotor.tweenManager.Add("pushOut", target, EaseType.Out);

	}

}
