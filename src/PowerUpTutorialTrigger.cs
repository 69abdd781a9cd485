/*
 * Plays a power-up tutorial and marks it succeeded once the player has that power-up active after
 * a tap. At Start, a speed tutorial with a negative y offset waits for StarStreakLocked
 * notifications. Other tutorials play at once when the PlayerPrefs value named after the power-up
 * is positive. Each OnTap schedules a check 0.05 s later, and repeated taps restart that delay. A
 * successful check stops listening for taps.
 */
using UnityEngine;

//	PowerUp Tutorial Display Component
//	Works by checking to see if 
//		-		the powerup's tutorial has been played before
//		-		the powerup has been obtained
public class PowerUpTutorialTrigger : MonoBehaviour {
	public bool firstTimePlayingLevel = true;

	public string powerupName;

	public int tutorialID;

	private PowerUpper powerUpper;

	private ItemType powerUp;

	public TutorialManager tutorialManager;

	public Transform onScreenLocation;
	private bool checkOnScreenLocation = false;

	private int lastStarStreakLock = -1;

	void Start()
	{
		if (tutorialManager == null)
		{
			tutorialManager = GetComponent<TutorialManager>();
		}

		powerUpper = GameState.Instance.playerMotor.GetComponent<PowerUpper>();

		// Enum.Parse throws if powerupName is not an ItemType member name, and the match is
		// case-sensitive.
		powerUp = (ItemType) System.Enum.Parse(typeof(ItemType), powerupName);

		if (powerUp == ItemType.Speed && tutorialManager.GetTutorialByID(tutorialID).offsetFromCenter.y < 0)
		{
			NotificationCenter.DefaultCenter.AddObserver(this, "StarStreakLocked");
		}
		else
		{
			if (PreviewLabs.PlayerPrefs.GetInt(powerupName, 0) > 0)
			{
				if (!firstTimePlayingLevel || GameState.Instance.GetLevelCompletedCount() == 0)
				{
					tutorialManager.Play(tutorialID);
				}
			}

			if (onScreenLocation != null)
			{
				checkOnScreenLocation = true;
			}
		}

		NotificationCenter.DefaultCenter.AddObserver(this, "OnTap");
	}

	void Update()
	{
		if (checkOnScreenLocation && GameState.Instance.gameStarted)
		{
			var t = tutorialManager.GetTutorialByID(tutorialID);
			if (t != null)
			{
				var cam = GameObject.FindWithTag("UICamera").GetComponent<Camera>();

				var vp = cam.WorldToViewportPoint(onScreenLocation.position);

				// Converts viewport coordinates (0 to 1, origin bottom-left) into offsets from
				// center, with y flipped. For example, viewport (0.75, 0.25) gives (0.25, 0.25).
				t.offsetFromCenter = new Vector2(vp.x - 0.5f, -(vp.y - 0.5f));
			}

			checkOnScreenLocation = false;
		}
	}

	void OnDisable()
	{
		CancelInvoke();
	}

	void OnTap()
	{
		CancelInvoke("CheckForPowerup");

		Invoke("CheckForPowerup", 0.05f);
	}

	void CheckForPowerup()
	{
		if (powerUpper.IsPowerActive(powerUp))
		{
			tutorialManager.Succeed();
			NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");
		}
	}

	void StarStreakLocked()
	{
		// Plays only when the lock count has risen past the last value seen, so repeated
		// notifications at the same count are ignored.
		if (GameState.Instance.starStreakLock > lastStarStreakLock)
		{
			if (!firstTimePlayingLevel || GameState.Instance.GetLevelCompletedCount() == 0)
			{
				tutorialManager.Play(tutorialID);
			}

			lastStarStreakLock = GameState.Instance.starStreakLock;
		}
	}

}
