using UnityEngine;

public class CharacterLevelUp : MonoBehaviour {
	
	private GameObject goTouch;
	private VisibilityToggler toggler;
	
	/// <summary>
	/// Subscribes on each enable and unsubscribes on disable, so one enable yields one level-up
	/// when the toggler ends.
	/// </summary>
	private void OnEnable()
	{		
		if(toggler == null)
		{
			toggler = GetComponent<VisibilityToggler>();
		}
		
		if(goTouch == null)
		{
			goTouch = GameObject.FindGameObjectWithTag("UserInputManager");
		}
		
		if(toggler != null)
		{
			toggler.OnEnd += HandleOnEnd;
		}
	}
	
	private void HandleOnEnd ()
	{
		toggler.OnEnd -= HandleOnEnd;
		
		Singlet<GameState>.Instance.LevelUpCharacter();	
	}
	
	private void OnDisable()
	{
		if(toggler != null)
		{
			toggler.OnEnd -= HandleOnEnd;
		}
	}
	
	private void DisableTouch()
	{
		toggler.OnEnd += EnableTouch;
		if(goTouch != null)
		{
			goTouch.SetActive(false);
		}
	}
	
	private void EnableTouch()
	{
		toggler.OnEnd -= EnableTouch;
		if(goTouch != null)
		{
			goTouch.SetActive(true);
		}
	}
}
