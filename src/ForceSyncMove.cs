/*
 * Chains one-shot event subscriptions. After the tutorial reports success, the next player jump
 * turns on forceSyncStartOnContact, and the first sync move start turns it off again. Each handler
 * unsubscribes itself before moving on. OnReplay reloads the motor from GameState and
 * re-subscribes to OnSucceed; it runs from Start and on every OnReplay notification.
 */
using UnityEngine;


public class ForceSyncMove : MonoBehaviour
{
	public TutorialManager tutorialManager;

	private CharacterMotor playerMotor;
	
	private void Start()
	{
		if(tutorialManager == null)
		{
			GameObject tutorialManagerGo = GameObject.FindGameObjectWithTag("TutorialManager");
			if(tutorialManagerGo != null)
			   tutorialManager = tutorialManagerGo.GetComponent<TutorialManager>();
		}
		
		NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");
		OnReplay();
	}
	
	private void OnSucceedHandler()
	{
		tutorialManager.OnSucceed -= OnSucceedHandler;
		
		playerMotor.OnJump += OnPlayerJumpHandler;
	}
	
	private void OnPlayerJumpHandler()
	{
		playerMotor.OnJump -= OnPlayerJumpHandler;
		playerMotor.forceSyncStartOnContact = true;
		
		playerMotor.OnSyncMoveStart += OnSyncMoveStartHandler;
	}

	private void OnSyncMoveStartHandler(SyncMove syncMove)
	{
		playerMotor.OnSyncMoveStart -= OnSyncMoveStartHandler;
		playerMotor.forceSyncStartOnContact = false;
	}
	
	private void OnReplay()
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;
		
		if(tutorialManager != null)
			tutorialManager.OnSucceed += OnSucceedHandler;
	}
}
