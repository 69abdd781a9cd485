/*
 * Sets up a one-time turn around the pivot on the player's first entry, or turns a passing
 * CollectorAnimator (1 for right, -1 for left). The triggered flag resets on enable, respawn and
 * minigame end.
 */
using UnityEngine;

public class TurnCornerTrigger : MonoBehaviour
{
	public bool turnLeft;
	public bool turnRight;
	public Transform pivot;
	private bool triggered;
	private CharacterMotor playerMotor;

	void Start()
	{
		// Get components and set them up appropriately
		playerMotor = Singlet<GameState>.Instance.playerMotor;

		// Register Notifications
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnMinigameEnd");
	}

	void OnTriggerEnter(Collider other)
	{
		// Once the player has triggered it, collectors are ignored as well until the next reset.
		if (triggered)
			return;

		if (other.CompareTag("Player"))
		{
			// Right wins when both flags are set; with neither set, the trigger is still spent.
			if (turnRight)
			{
				playerMotor.turnRight = true;
				playerMotor.turnPivot = pivot.position;
			}
			else if (turnLeft)
			{
				playerMotor.turnLeft = true;
				playerMotor.turnPivot = pivot.position;
			}

			triggered = true;

			// The turn is prepared at once only while the speed power is active.
			if (playerMotor.powerUpper.IsPowerActive(ItemType.Speed))
			{
				playerMotor.PrepForTurn();
			}
		}
		else
		{
			// Collector turns never set triggered, so several collectors can each turn here.
			CollectorAnimator collector = other.GetComponent<CollectorAnimator>();
			if(collector != null)
			{
				if(turnRight)
				{
					collector.TurnCorner(1, pivot.position);
				}
				else if(turnLeft)
				{
					collector.TurnCorner(-1, pivot.position);
				}
			}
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

	void OnMinigameEnd()
	{
		triggered = false;
	}
}
