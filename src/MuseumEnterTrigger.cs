/*
 * Breaks glass windows when the running, living player enters this trigger. An entry trigger
 * smashes every window, but only when they were randomly left closed and the player is in the
 * center lane; an exit trigger smashes the window on the player's side lane. Awake caches the
 * window objects and their open rotations and creates hidden shattered copies. OnEnable and the
 * OnRespawn notification bring back the intact windows, and OnEnable also rolls a new open or
 * closed state. In endless mode a non-exit trigger also raises player speed and obstacle density.
 */
using UnityEngine;

public class MuseumEnterTrigger : MonoBehaviour {

	public bool exitTrigger;

	public Transform[] windows;

	public Transform[] shatteredWindows;
	
	public bool shatteredWindowsInstanced;


    Quaternion[] originalWindowRotations;
		
	bool triggered;

	public bool windowOpen = true;

	CharacterMotor playerMotor;
	
	ObstacleManager obstacleManager;

	GameObject[] windowsGo;
	
	GameObject[] shatteredWindowsGo;
	
	bool playerSpeedIncreased;

	void Awake() {
		if (windows != null && windows.Length > 0)
		{
			windowsGo = new GameObject[windows.Length];
			originalWindowRotations = new Quaternion[windows.Length];
			for (int i = 0; i < windows.Length; i ++)
			{
				windowsGo[i] = windows[i].gameObject;
				originalWindowRotations[i] = windows[i].localRotation;
			}

		}

		if (!shatteredWindowsInstanced)
		{
			shatteredWindowsGo = new GameObject[shatteredWindows.Length];

			for (int i = 0; i < shatteredWindows.Length; i ++)
			{
				shatteredWindows[i] = (Transform) Instantiate(shatteredWindows[i]);
				shatteredWindowsGo[i] = shatteredWindows[i].gameObject;
				shatteredWindowsGo[i].SetActive(false);
			}

			shatteredWindowsInstanced = true;
		}

        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
    }

	void OnEnable () {
		ResetWindows();
		if (!exitTrigger)
		{
			// Random.Range with int arguments excludes the upper bound, so this is an even choice
			// between 0 and 1. A result of 1 closes the windows by setting their local rotation to
			// identity.
			if (Random.Range(0, 2) == 1)
			{
				windowOpen = false;
				for (int i = 0; i < windows.Length; i ++ )
					windows[i].localRotation = Quaternion.identity;
			}
			else
			{
				windowOpen = true;
				for (int i = 0; i < windows.Length; i ++ )
					windows[i].localRotation = originalWindowRotations[i];
			}
		}
		
		else windowOpen = false;

		playerSpeedIncreased = false;
	}


	void Start () {
		playerMotor = GameState.Instance.playerMotor;
		obstacleManager = GameState.Instance.gameManager.obstacleManager;
	}
	
	void OnTriggerEnter ( Collider other ) {

		if (!triggered)
		{
			LevelBuilder.Instance.ResetCeilingHeight();
			
			if (!playerMotor.state.dead && playerMotor.state.running)
			{
				if (other.CompareTag("Player"))
				{
					if (exitTrigger)
					{
						// Left lane, or any lane other than right, uses window 0 and the right
						// lane uses window 1. The center lane breaks nothing here.
						int windowIndex = 0;

						if (playerMotor.currentLane == (int)Lane.Right)
							windowIndex = 1;

						if (playerMotor.currentLane != (int)Lane.Center)
						{
							windowsGo[windowIndex].SetActive(false);
							shatteredWindowsGo[windowIndex].SetActive(true);
							shatteredWindows[windowIndex].localPosition = transform.root.position;
							shatteredWindows[windowIndex].localRotation = transform.root.rotation;

							playerMotor.ShakeCamera(2, 0.1f);
							DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("windowShatterSmall", transform, 1.0f);


							StartCoroutine(playerMotor.GrantScorePoints(100, "Awesome!\n"));
						}
					}

					else
					{
						// Only closed windows block the center lane, so an open window or a side
						// lane lets the player pass without anything shattering.
						if (!windowOpen && playerMotor.currentLane == (int)Lane.Center)
						{
							for (int i = 0; i < windows.Length; i ++)
								windowsGo[i].SetActive(false);

							for (int i = 0; i < shatteredWindows.Length; i ++)
							{
								shatteredWindowsGo[i].SetActive(true);
								shatteredWindows[i].localPosition = transform.root.position;
								shatteredWindows[i].localRotation = transform.root.rotation;
							}

							playerMotor.ShakeCamera(2, 0.1f);
							DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("windowShatter", transform, 1.0f);

							StartCoroutine(playerMotor.GrantScorePoints(100, "Awesome!\n"));
						}

						// Endless-mode difficulty ramp. Speed rises by 1 at most once per enable
						// and stops at 15, so 14 becomes 15 and 15 stays 15. Lanes may hold 2
						// obstacles, and modules climb by one toward a cap of 7.
						if (LevelBuilder.Instance.IsEndless)
						{
							if (!playerSpeedIncreased && playerMotor.originalSpeed < 15)
							{
								playerMotor.originalSpeed = playerMotor.originalSpeed + 1;
								playerSpeedIncreased = true;
							}

							if (obstacleManager.maxPerLane == 1)
								obstacleManager.maxPerLane = 2;
							
							if (obstacleManager.maxPerModule < 7)
								obstacleManager.maxPerModule = obstacleManager.maxPerModule + 1;
						}
					}

					// This is set only after the running player enters, so earlier contacts from
					// other colliders leave the trigger armed.
					triggered = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Restores intact windows and hides the shattered copies, but leaves rotations and windowOpen
	/// unchanged. After a respawn the windows keep the state rolled in the last OnEnable.
	/// </summary>
	void ResetWindows()
	{
		triggered = false;

		for (int i = 0; i < windows.Length; i ++)
			windowsGo[i].SetActive(true);

		for (int i = 0; i < shatteredWindowsGo.Length; i ++ )
		{
			shatteredWindowsGo[i].SetActive(false);
		}
	}

    void OnRespawn ()
	{
		ResetWindows();
	}

}
