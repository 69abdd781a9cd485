using UnityEngine;

public class CharacterLevelUp : MonoBehaviour {
	
	private GameObject goTouch;
	private VisibilityToggler toggler;
	
	/// <summary>
	/// Subscribes again on each enable. Each subscription yields one level-up when the toggler
	/// ends, then removes itself.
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
