/*
 * Drives a menu character's Animator and effects from notifications. On enable it sets an entrance
 * trigger picked from saved prefs. A level-up notification plays a delayed level-up trigger and
 * matching effect, and StartLevel plays the exit trigger and then briefly attaches a revive prop.
 * Map transforms make the character duck, then stand up and re-expand the info bubble. Delayed
 * steps use Invoke by method name, and all of them are dropped on disable.
 */
using UnityEngine;

public class CharacterMotorMenu : MonoBehaviour
{

	public Animator animator;
	public FXHandler fxHandler;

	readonly Vector3 charPositionOnScreen = new Vector3 (0.5f, 0.2f, 0f);
	
	AnimatorStateInfo animState;
	/// <summary>
	/// Set true while ducking for a map transform; StandUp and OnEnable reset it.
	/// </summary>
	bool lookAtFinger;

	void Awake ()
	{
		if(animator == null)
			animator = GetComponent<Animator> () as Animator;

		if(fxHandler == null)
			fxHandler = GetComponent<FXHandler>();

		// Each notification name matches a handler method below, so rename both together.
		// Observers are added once, and only if GameState is ready.
		if (Singlet<GameState>.IsReady ()) {
			NotificationCenter.DefaultCenter.AddObserver (this, "StartLevel");
			NotificationCenter.DefaultCenter.AddObserver (this, "LevelUpCharacter");
			NotificationCenter.DefaultCenter.AddObserver (this, "OnMapTransformStarted");
			NotificationCenter.DefaultCenter.AddObserver (this, "OnMapTransformEnded");
		}
	}

	void OnEnable() {
		if (Singlet<GameState>.IsReady ()) {
			// The big entrance plays only when toMenuFrom is 0 and introPlayed is false or unset;
			// every other case uses the plain enter trigger.
			if(PreviewLabs.PlayerPrefs.GetInt("toMenuFrom") == 0 && !PreviewLabs.PlayerPrefs.GetBool("introPlayed", false))
				animator.SetTrigger("enterBig");
			else
				animator.SetTrigger(HashIDs.enter);
		}
			
		lookAtFinger = false;
	}

	void OnDisable(){
		// With no arguments this cancels every pending Invoke on this component: level-up, revive
		// prop, stand-up and bubble.
		CancelInvoke ();
	}

	void LevelUpCharacter(){
		if (Debug.isDebugBuild)
			Debug.Log ("Leveling up");
		Invoke ("PlayLevelupAnim", 1.80f);
	}

	public void PlayLevelupAnim(){
		// The effect index is level + 1, capped at 11. Level 3 plays effect 4, and levels 10 and
		// above play effect 11, so fxList needs at least 12 entries.
		animator.SetTrigger("levelup");

		//when we get past 10 play affect for level 10
		if (Singlet<GameState>.Instance.characterLevel >= 10)
			fxHandler.PlayFX (11);
		else
			fxHandler.PlayFX (Singlet<GameState>.Instance.characterLevel + 1);
	}

	public void StartLevel()
	{
		animator.SetTrigger (HashIDs.exit);
		Invoke ("AttachReviveProp", 0.17f);
	}

	/// <summary>
	/// Need to attach a prop to the jogger when they are using a revive
	/// </summary>
	public void AttachReviveProp(){
		Transform handJnt = null;
		// If no LinkJnt is found under this transform, no prop is spawned.
		if (transform.FindChildRecursive("LinkJnt", out handJnt)) {
			GameObject reviveProp = (GameObject)Instantiate(Resources.Load("Items/reviveProp"), handJnt.position, handJnt.rotation);
			reviveProp.GetComponent<TransformConstraint> ().driver = handJnt;
			Destroy (reviveProp,1.25f); //delete after 1.25 seconds
		}

	}

	void OnMapTransformStarted()
	{
		// Stop any pending standup calls
		CancelInvoke ("StandUp");
		// Cancelling both keeps the character ducked when a new transform starts before the
		// previous one's timers fire.
		CancelInvoke ("ShowCharacterBubble");
		animator.SetBool (HashIDs.duck, true);
		lookAtFinger = true;
	}

	void OnMapTransformEnded()
	{
		Invoke ("StandUp", 1f);

		// Only show again if the character isn't selected and showing
		if (!Singlet<MenuCharacterManager>.Instance.selectedCharacterActive) {
			Invoke ("ShowCharacterBubble", 2f);
		}
	}

	void StandUp()
	{
		animator.SetBool (HashIDs.duck, false);
		lookAtFinger = false;
	}

	void ShowCharacterBubble()
	{
		// Does nothing if the bubble is missing or inactive; it only expands a minimized display.
		if (Singlet<MenuUIManager>.Instance.characterBubble != null && 
			Singlet<MenuUIManager>.Instance.characterBubble.activeSelf) {
			CharacterInfoDisplay cid =
				Singlet<MenuUIManager>.Instance.characterBubble.GetComponentInChildren<CharacterInfoDisplay> ();
			if(cid != null && cid.minimized)
				cid.ToggleMinimize ();
		}
	}
}
