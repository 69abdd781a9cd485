/*
 * Tapping makes the menu character manager focus on this button's character, but only once a
 * character has been spawned.
 */
using UnityEngine;

public class UICharacterButton : UITapButton {
	public Transform character;
	
	protected override void OnTap() {
		if (Singlet<MenuCharacterManager>.Instance.characterSpawned) {
			Singlet<MenuCharacterManager>.Instance.FocusOnCharacter(character);
		}
	}
}
