/*
 * Draws stamina hearts and a countdown to the next charge, doing nothing when stamina is disabled.
 * Full and empty heart templates stay hidden and are cloned per stamina point. While stamina is
 * not full, Update refreshes the H:MM:SS text once per second of unscaled time.
 */
using UnityEngine;
using System;

using UnityEngine.UI;

public class StaminaMeter : MonoBehaviour {
	public Text timerText;
	public GameObject emptyHeart;
	public GameObject fullHeart;
	public GameObject animatedHeart;

	private StaminaManager manager;
	private DateTime time;
	private bool updateDisplay;
	private char[] str;
	private float lastCheckTime;
	private GameObject[] hearts;
	private int lastPlayerStamina = -1;

	/// <summary>
	/// Remaining time in ticks, reset to long.MaxValue so the first countdown tick always queries
	/// the manager; once it reaches zero or below the countdown stops.
	/// </summary>
	private long val = long.MaxValue;
	void Awake() {
		if (GameParameters.Instance.useStamina) {
			str = new char[7];
			str[1] = ':';
			str[4] = ':';

			manager = StaminaManager.Instance;
			hearts = new GameObject[manager.maxStamina];
			emptyHeart.SetActive( false );
			fullHeart.SetActive( false );

			if( animatedHeart != null)
				animatedHeart.SetActive( false);
		}
	}


	void OnEnable() {
		if (GameParameters.Instance.useStamina) {
			UpdateMeter ();

			NotificationCenter.DefaultCenter.AddObserver (this, "StaminaCharged");
		}

		val = long.MaxValue;
	}

	void OnDisable() {
		if (NotificationCenter.IsReady ())
			NotificationCenter.DefaultCenter.RemoveObserver (this, "StaminaCharged");
	}

	void Update () {
		if ( updateDisplay && Time.unscaledTime >= lastCheckTime + 1.0f) {
			UpdateCountdown();
			lastCheckTime = Time.unscaledTime;
				}
	}

	void UpdateCountdown() {
		if (val > 0) {
			val = manager.GetRemainingTime ();

			// Hours take one character, so 1 h 5 min 9 s renders as 1:05:09, with the colons fixed
			// in Awake.
			TimeSpan ts = new TimeSpan (val);
			str[0] = Utils.numberChars[ts.Hours];
			str[2] = Utils.numberChars[ts.Minutes/10];
			str[3] = Utils.numberChars[ts.Minutes%10];
			str[5] = Utils.numberChars[ts.Seconds/10];
			str[6] = Utils.numberChars[ts.Seconds%10];
			timerText.text = new string(str);
		} else
			updateDisplay = false;
	}
	
	public void UpdateMeter() {
		// lastPlayerStamina starts at -1, so the first call always builds the hearts.
		if (lastPlayerStamina != manager.playerStamina) {
			for (int i = 0; i < hearts.Length; i++) {
				if (hearts [i] != null) {
					Destroy (hearts [i]);
				}
			}

			Transform parent = fullHeart.transform.parent;
			for(int i = 0; i < manager.playerStamina; i++){
				var heart = GameObject.Instantiate(fullHeart, parent) as GameObject;
				hearts[i] = heart;
			}
			
			parent = emptyHeart.transform.parent;
			for(int i = manager.playerStamina; i < manager.maxStamina; i++){
				var heart = GameObject.Instantiate(emptyHeart, parent) as GameObject;
				hearts[i] = heart;
			}

			for (int i = 0; i < hearts.Length; i++)
				hearts [i].SetActive (true);

			lastPlayerStamina = manager.playerStamina;

			if( animatedHeart != null)
				animatedHeart.SetActive( false);
		}

		
		if (!manager.isStaminaFull) {
			timerText.enabled = true;
			updateDisplay = true;
			val = long.MaxValue;
		}
		else {
			timerText.enabled = false;
			updateDisplay = false;
		}
	}

	void StaminaCharged(){
		if (animatedHeart != null) {
			// The heart at index lastPlayerStamina is the first empty one. The animated heart
			// takes its layout slot and plays while that heart is destroyed, and the rebuild
			// follows 0.25 s later.
			animatedHeart.transform.SetSiblingIndex (hearts[lastPlayerStamina].transform.GetSiblingIndex ());
			animatedHeart.SetActive (true);
			animatedHeart.GetComponent<Animator>().SetTrigger(HashIDs.reset);
		}

		Destroy (hearts [lastPlayerStamina]);
		Invoke("UpdateMeter", 0.25f);
	}



}
