/*
 * Shows one objective row: a label, empty and complete icons, an optional objective icon looked up
 * by sprite name from the ObjectiveIcons singleton, and an effect object kept hidden until
 * JustCompleted turns it and the animator's justCompleted flag on.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIObjectiveItem : MonoBehaviour {

	public Text label;
	public Image emptyIcon;
	public Image completeIcon;
	public GameObject fx;

	public Animator animator;

	public Image objectiveIcon;

	void Awake() {
		if (animator == null) {
			animator = GetComponent<Animator>();
		}

		if (fx != null) {
			fx.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns false and keeps the current sprite when there is no icon image or the name finds no
	/// sprite.
	/// </summary>
	public bool SetObjectiveIcon(string spriteName) {
		Debug.Log("spriteName: " + spriteName);

		if (objectiveIcon != null) {		
			Sprite newSprite = Singlet<ObjectiveIcons>.Instance.Get(spriteName);
			
			if (newSprite != null) {
				objectiveIcon.sprite = newSprite;
				return true;
			}
		}

		return false;
	}
	
	public void HideObjectiveIcon() {
		objectiveIcon.gameObject.SetActive(false);
	}

	public void JustCompleted() {
		if (animator != null) {
			animator.enabled = true;
			completeIcon.enabled = true;
			animator.SetBool("justCompleted", true);
		}

		if (fx != null) {
			fx.SetActive(true);
		}

		label.color = new Color(1.0f, 0.8f, 0.4f, 1.0f);
	}

	public void SetCompleteState(bool isComplete = false) {
		completeIcon.enabled = isComplete;
		emptyIcon.enabled = !isComplete;

		if (isComplete) {
			label.color = new Color(1.0f, 0.8f, 0.4f, 1.0f);
		} else {
			label.color = Color.white;
		}
	}
}
