/*
 * A world item that, when the player's collider enters its trigger while the character is running
 * and not dead, activates its item type on the player's PowerUpper and then disables itself.
 */
using UnityEngine;

public class PowerUpItem : WorldItem {
	protected PowerUpper powerUpper;

	protected override void Awake () {
		base.Awake ();

		powerUpper = Singlet<GameState>.Instance.playerMotor.GetComponent<PowerUpper> ();
	}

	void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player") && !powerUpper.character.state.dead && powerUpper.character.state.running) {
			ActivateItem();
		}
	}

	public virtual void ActivateItem() {
        powerUpper.Activate(itemType);

		DeactivateItem();
	}

	public virtual void DeactivateItem() {
		gameObject.SetActive(false);
	}
}
