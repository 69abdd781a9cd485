/*
 * Shows the level timer as mm:ss in a UI Text, counting up from game start or down from a
 * per-level limit read from the database. OnEnable decides whether the timer shows and whether it
 * counts down, then starts UpdateDisplay, which refreshes the text once a second after the game
 * starts. In countdown mode the text flashes red for the last nine seconds and stays red at zero,
 * when the loop stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Mono.Data.Sqlite;
using DarkTonic.MasterAudio;

public class TimeDisplay : MonoBehaviour {
	public Text display;
	public bool countdown;
	public int startSeconds;
	public string timeOutSound;
	
	public GameState gameState;
	
	/// <summary>
	/// Holds the five mm:ss characters. Index 2 gets the colon once in UpdateDisplay and the other
	/// four are overwritten each tick, so the array is reused rather than rebuilt.
	/// </summary>
	private char[] timeChars = new char[5];
	public Color displayColor = Color.white;

    void Awake () {
		gameState = Singlet<GameState>.Instance;
	}

	void OnEnable () {
		if (display == null) {
			display = GetComponent<Text>();
		}
		
		if (gameState.timedLevel && display != null) {
			display.enabled = true;
			if (!Singlet<LevelBuilder>.Instance.IsEndless) {
				SQLite db = SqlUtils.OpenDB();
				// A positive elapsedTime limit for this level switches the timer to a countdown
				// from that many seconds. Endless levels and a zero limit keep counting up.
				int compareValue = (int)db.ExecuteScalar("SELECT CompareValue FROM ObjectiveCompareFactors WHERE LevelID = " + gameState.activeLevelID + " AND CompareFactor = 'elapsedTime'");
				if (compareValue > 0) {
					startSeconds = compareValue;
					countdown = true;
				}
			}
			ResetDisplayColor();
			StartCoroutine(UpdateDisplay());
		} else {
			display.enabled = false;
		}
	}

	private IEnumerator UpdateDisplay () {
		timeChars[2] = ':';
		
		while (true) {
			if (gameState.gameStarted) {
				int time = (int)gameState.GetGameElapsedTime();
				if (countdown) {
					time = startSeconds - time;
					// The remaining time is clamped at 0, so an overrun still shows 00:00 and
					// reaches the time-out branch below.
					if (time < 0) time = 0;
				}
				
				// TimeSpan.Minutes is the minutes part within the hour, so hours drop out: 125 s
				// gives "02:05", and 3725 s also gives "02:05".
				TimeSpan timeSpan = TimeSpan.FromSeconds(time);
				timeChars[0] = Utils.numberChars[timeSpan.Minutes / 10];
				timeChars[1] = Utils.numberChars[timeSpan.Minutes % 10];
				timeChars[3] = Utils.numberChars[timeSpan.Seconds / 10];
				timeChars[4] = Utils.numberChars[timeSpan.Seconds % 10];
				
				display.text = new string(timeChars);
			
				if (countdown) {
					// At zero the sound plays once, the colour stays red and yield break ends the
					// coroutine. Under ten seconds the text turns red each tick and goes back half
					// a second later, which makes it flash.
					if (time == 0) {
						if (!String.IsNullOrEmpty(timeOutSound)) {
							MasterAudio.PlaySoundAndForget(timeOutSound);
						}
						display.color = Color.red;
						yield break;
					} else if (time < 10) {
						display.color = Color.red;
						Invoke("ResetDisplayColor", 0.5f);
					}
				}
			}
			yield return Yielders.Get(1.0f);
		}
	}
	
	void OnDisable () {
		// Cancels a pending ResetDisplayColor so it can't run after the object is disabled.
		CancelInvoke();
	}
	
	void ResetDisplayColor () {
		display.color = displayColor;
	}
}
