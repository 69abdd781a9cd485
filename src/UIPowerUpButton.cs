/*
 * Shows how many power-ups of one type the player holds, read from PlayerPrefs under the enum
 * name, and activates that power-up on the player during play. Start only fetches the in-game
 * references outside the main menu, so ActivatePowerup depends on being used inside a level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIPowerUpButton : MonoBehaviour {

	public ItemType powerupType;
	public Text countText;
	
	int count;
	PowerUpper playerPowerup;
	TutorialManager tutorialManager;
	CharacterMotor playerMotor;

	void Start() {
		if (!Singlet<GameState>.Instance.mainMenuActive) {
			tutorialManager = Singlet<GameState>.Instance.tutorial;
			playerMotor = Singlet<GameState>.Instance.playerMotor;
			playerPowerup = playerMotor.GetComponent<PowerUpper>();
		}
		DisplayCount();
	}

	public void DisplayCount() {
		if (countText == null) {
			return;
		}

		count = PreviewLabs.PlayerPrefs.GetInt(powerupType.ToString(), 0);
		// With none held, the button is hidden in a level; in the main menu it is shown only once
		// the character level reaches the power-up's level.
		if (count == 0) 
		{
			if (!Singlet<GameState>.Instance.mainMenuActive) {
				gameObject.SetActive(false);
			}
			else if (Singlet<GameState>.Instance.characterLevel < PowerUpper.GetPowerUpLevel(powerupType)) {
				gameObject.SetActive(false);
			}
			else {
				gameObject.SetActive(true);
			}
			return;
		}

		if (countText != null) {
			countText.text = count.ToString();
		}
	}

	public void ActivatePowerup() {
		playerPowerup.Activate(powerupType, true);
		playerMotor.SuspendShooting(0.1f);

		// The count is read again after activation, and an active tutorial receives the button's
		// name as ButtonTap input.
		DisplayCount();

		// Play Tutorial
		if (tutorialManager != null && tutorialManager.isActiveAndEnabled && tutorialManager.playing) {
			Hashtable buttonPressed = new Hashtable();
			buttonPressed.Add("button", gameObject.name);
			tutorialManager.SetPlayerInput(TutorialType.ButtonTap, buttonPressed);
		}
	}
}
