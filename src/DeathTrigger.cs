using UnityEngine;

/// <summary>
/// Death trigger used to make player "die" via a decent amount of fall speed into a plane.
/// </summary>
public class DeathTrigger : MonoBehaviour 
{
    private CharacterMotor playerMotor;

	private bool triggered;

	void OnEnable()
	{
		triggered = false;
	}
	
	// Use this for initialization
	void Start () 
    {
        playerMotor = Singlet<GameState>.Instance.playerMotor;
	}
	
	void OnTriggerStay () 
    {
        // Fires only once per enable, and not while a jump is starting or in progress, so a jump
        // arc passing through the plane does not end the run.
        if(!triggered && !playerMotor.state.jump && !playerMotor.state.jumping)
        {
			playerMotor.swipeSuspended = true; // suspend swipes
			playerMotor.tapSuspended = true; // suspend taps
            playerMotor.state.invulnerable = false;
			playerMotor.cameraController.followTarget = false;

            playerMotor.EndWallRun();
            playerMotor.state.vaultActive = false;
            playerMotor.tweenManager.StopTween(true);
            playerMotor.powerUpper.DeactivateAll();
			// Stopped by name, so this only stops a coroutine that was started by name on the
			// motor.
			playerMotor.StopCoroutine("CheckForEndOfModule");

			triggered = true;
        }
	}
}
