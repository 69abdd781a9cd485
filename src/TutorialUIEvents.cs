/*
 * EndTutorial hides the SpriteRenderer on this object.
 */
using UnityEngine;

public class TutorialUIEvents : MonoBehaviour {
	
	public void EndTutorial () {
		GetComponent<SpriteRenderer>().enabled = false;
	}
}
