/*
 * Plays the player's window-break animation once on entry, but only when a MuseumEnterTrigger is
 * linked and its window is closed. The flag resets on enable and respawn.
 */
using UnityEngine;

public class WindowBreakAnimTrigger : MonoBehaviour {
    public MuseumEnterTrigger museumEnterTrigger;
    private bool triggered = false;

    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
    }

	void OnTriggerEnter() {
        if (!triggered && museumEnterTrigger != null && !museumEnterTrigger.windowOpen)
        {
            Singlet<GameState>.Instance.playerMotor.PlayBreakWindowAnim();
            triggered = true;
        }
	}

	void OnEnable()
	{
		triggered = false;
	}

	void OnRespawn()
	{
		triggered = false;
	}
}
