/*
 * Sets Animator bool parameters when something enters, stays in or exits this object's trigger
 * collider. Start splits each comma-separated list of parameter names into an array. Each trigger
 * callback then sets every name in its Active array to true and every name in its Inactive array
 * to false, logging each change in debug builds. When no Animator is assigned, the player's
 * Animator from the GameState singleton is used.
 */
using UnityEngine;

public class AnimTrigger : MonoBehaviour {
	public Animator animator;
	public string   onEnterActive;
	public string   onEnterInactive;
	public string   onEnterRun;
	public string   onStayActive;
	public string   onStayInactive;
	public string   onStayRun;
	public string   onExitActive;
	public string   onExitInactive;
	public string   onExitRun;

	/// <summary>
	/// Split forms of the matching public strings; each stays null when its source string is empty,
	/// and the trigger callbacks skip null arrays.
	/// </summary>
	private string[] enterActiveFlags;
	private string[] enterInactiveFlags;
	private string[] enterRun;
	private string[] stayActiveFlags;
	private string[] stayInactiveFlags;
	private string[] stayRun;
	private string[] exitActiveFlags;
	private string[] exitInactiveFlags;
	private string[] exitRun;

	// Use this for initialization
	void Start() {
		// Without an assigned Animator, this trigger drives the player's Animator instead.
		if (animator == null)
			animator = Singlet<GameState>.Instance.playerMotor.GetComponent<Animator>();

		// Split keeps each piece as written, so "Run, Jump" yields "Run" and " Jump", and the
		// leading space becomes part of the second parameter name.
		if (onEnterActive != string.Empty)
			enterActiveFlags = onEnterActive.Split(',');
		if (onEnterInactive != string.Empty)
			enterInactiveFlags = onEnterInactive.Split(',');
		if (onStayActive != string.Empty)
			stayActiveFlags = onStayActive.Split(',');
		if (onStayInactive != string.Empty)
			stayInactiveFlags = onStayInactive.Split(',');
		if (onExitActive != string.Empty)
			exitActiveFlags = onExitActive.Split(',');
		if (onExitInactive != string.Empty)
			exitInactiveFlags = onExitInactive.Split(',');
	}

	void OnTriggerEnter() {
		// Active names are set before Inactive ones, so a name listed in both ends up false.
		if (enterActiveFlags != null) {
            foreach (string s in enterActiveFlags) {
                animator.SetBool(s, true);
                if(Debug.isDebugBuild) Debug.Log(gameObject.name+" - "+s+" : true on enter");
            }
		}
		if (enterInactiveFlags != null) {
            foreach (string s in enterInactiveFlags) {
                animator.SetBool(s, false);
                if(Debug.isDebugBuild) Debug.Log(gameObject.name+" - "+s+" : false on enter");
            }
		}
	}

	/// <summary>
	/// Runs every physics step while a collider remains inside, setting the same values again each
	/// time.
	/// </summary>
	void OnTriggerStay() {
		if (stayActiveFlags != null) {
			foreach (string s in stayActiveFlags) {
				animator.SetBool(s, true);
                if(Debug.isDebugBuild) Debug.Log(gameObject.name+" - "+s+" : true on Stay");
            }
		}
		if (stayInactiveFlags != null) {
			foreach (string s in stayInactiveFlags) {
				animator.SetBool(s, false);
                if(Debug.isDebugBuild) Debug.Log(gameObject.name+" - "+s+" : false on Stay");
            }
		}
	}

	void OnTriggerExit() {
		if (exitActiveFlags != null) {
			foreach (string s in exitActiveFlags) {
				animator.SetBool(s, true);
                if(Debug.isDebugBuild) Debug.Log(gameObject.name+" - "+s+" : true on Exit");
            }
		}
		if (exitInactiveFlags != null) {
			foreach (string s in exitInactiveFlags) {
				animator.SetBool(s, false);
                if(Debug.isDebugBuild) Debug.Log(gameObject.name+" - "+s+" : false on Exit");
            }
		}
	}
}
