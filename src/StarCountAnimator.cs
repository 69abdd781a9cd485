/*
 * Watches the in-play star count each LateUpdate: a rise fires the pop trigger, and a drop flashes
 * the icon red and tweens back to its original color over 0.25 s.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarCountAnimator : MonoBehaviour {
	public Animator animator;
	public Image icon;
	
	private int lastStars;
	private Color originalColor;
	private GameState gameState;

	void Awake () {
		gameState = GameState.Instance;
	}

	void Start () {
		if (animator == null)
			animator = GetComponent<Animator> ();

		originalColor = icon.color;
	}

	void LateUpdate () {
		if (lastStars < gameState.playStats.stars) {
			animator.SetTrigger (HashIDs.pop);
			lastStars = gameState.playStats.stars;
		} else if (lastStars > gameState.playStats.stars) {
			// Cancelling stops an earlier flash from fighting this one; the completion callback
			// sets the exact original color.
			LeanTween.cancel (icon.gameObject);

			LeanTween.value (icon.gameObject, SetColor, new Color(1, 0, 0), originalColor, 0.25f).setOnComplete (SetColor);

			lastStars = gameState.playStats.stars;
		}
	}

	void SetColor () {
		SetColor (originalColor);
	}

	void SetColor (Color color) {
		icon.color = color;
	}
}
