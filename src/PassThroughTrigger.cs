/*
 * When a collider tagged DeathCollider enters, adds it to the power-up disabled list and calls
 * shield deactivation with 0.5f.
 */
using UnityEngine;

public class PassThroughTrigger : MonoBehaviour {

	// COMPONENTS
	public CharacterMotor player;		//	local var for quick access
		
	protected virtual void Start () {
		player = GameState.Instance.playerMotor;
	}

	protected virtual void OnTriggerEnter( Collider hit ) {
		if (hit.CompareTag("DeathCollider"))
		{
			player.powerUpper.AddToDisabledList(hit);
			
			player.powerUpper.Deactivate(ItemType.Shield, 0.5f);
		}
	}
}
