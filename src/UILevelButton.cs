/*
 * A tap opens the objectives window for levelName, and a StartLevel notification disables this
 * component.
 */
using UnityEngine;

public class UILevelButton : UITapButton {
	public string levelName;
	public SphereCollider buttonCollider;
	
	protected override void Awake() {
		base.Awake();
		NotificationCenter.DefaultCenter.AddObserver(this, "StartLevel");
	}

	protected override void OnTap() {
		Singlet<MenuUIManager>.Instance.OpenObjectives(this, levelName);
	}
	
	void StartLevel() {
		this.enabled = false;
	}
}
