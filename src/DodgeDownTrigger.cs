using UnityEngine;
using System.Collections;

/// <summary>
/// Dodge down trigger will cause the player to dodge down at a predetermined point and will release him after
/// a distance that is set or calculated by the player's speed.
/// </summary>
public class DodgeDownTrigger : MonoBehaviour 
{
	public CharacterMotor	playerMotor;

	// Use this for initialization
	void Start () 
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;
	}
	
	void OnTriggerEnter()
	{
		StartCoroutine(Do());
	}

	IEnumerator Do()
	{
		playerMotor.DodgeDown();
		playerMotor.state.jumpEnabled = false;
		if(Debug.isDebugBuild) Debug.Log("jumpEnabled : false on enter");
		// Keeps the player ducked for a fixed 0.2 seconds, not a distance, and jumping is blocked
		// for that whole window.
		yield return Yielders.Get(0.2f);
        playerMotor.StandUp();
        playerMotor.state.jumpEnabled = true;
		if(Debug.isDebugBuild) Debug.Log("jumpEnabled : true on exit");
	}
}
