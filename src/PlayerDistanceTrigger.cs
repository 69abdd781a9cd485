/*
 * Fires Triggered when the player's estimated time to reach compareObject drops to
 * triggerSecondsEarlier or less, then stops checking. It polls at checksPerSecond rather than
 * every frame, and enabling the component restarts polling.
 */
using UnityEngine;

public class PlayerDistanceTrigger : MonoBehaviour {

	public Transform compareObject;
	public bool checkOnlyWhenRunning = true;
	public float triggerSecondsEarlier;
	public bool checking;
	public float checksPerSecond = 60;

	float checkInterval;
	float checkElapsedTime;

	public CharacterMotor player;

	public System.Action Triggered;

	GameState gameState;

	void Awake()
	{
		if (compareObject == null)
			compareObject = transform;

		gameState = GameState.Instance;
		player = gameState.playerMotor;
	}

	public void StartChecking()
	{
		checking = true;
		// For example, 60 checks per second gives an interval of about 0.0167 s.
		checkInterval = (1 / checksPerSecond);
		checkElapsedTime = 0;
	}

	void OnEnable()
	{
		StartChecking ();
	}

	void OnDisable()
	{
		checking = false;
	}

	void Update()
	{
		if (checking)
		{
			if (checkElapsedTime >= checkInterval)
			{
				if (gameState.levelLoaded)
				{
					if (!checkOnlyWhenRunning || player.state.running)
					{
						if (Triggered != null && compareObject != null)
						{
							if (player.GetDistanceTime(compareObject.position, false) <= triggerSecondsEarlier)
							{
								Triggered();
								checking = false;
							}
						}
					}
				}

				checkElapsedTime = 0;
			}
			else
				checkElapsedTime += Time.deltaTime;
		}
	}
}
