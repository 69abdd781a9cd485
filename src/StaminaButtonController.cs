/*
 * Decides whether the level-start button or the out-of-stamina button shows, and handles what the
 * latter offers. The stamina button appears only when stamina is in use and the player has none
 * left. If stamina applies to new levels only, the active level must also be beyond the highest
 * completed one. Pressing it asks yes or no: from the main menu a yes opens the shop's products,
 * elsewhere it plays a reward video. StaminaCharged and CompletedAd notifications put the start
 * button back.
 */
using UnityEngine;
using System.Collections.Generic;

public class StaminaButtonController : MonoBehaviour {

	public GameObject startButton;
	public GameObject staminaButton;

	void Start(){
		NotificationCenter.DefaultCenter.AddObserver(this, "StaminaCharged");
		NotificationCenter.DefaultCenter.AddObserver(this, "CompletedAd");
	}

	void OnEnable() {
		if (!GameParameters.Instance.staminaForNewLevelsOnly || GameState.Instance.activeLevelID > GameState.Instance.highestCompletedLevelID) {
			bool startActive = GameParameters.Instance.useStamina && !StaminaManager.Instance.hasStamina;
			
			staminaButton.SetActive(startActive);
			startButton.SetActive(!startActive);
		} else {
			staminaButton.SetActive(false);
			startButton.SetActive(true);
		}
	}
	
	void StaminaCharged(){
		staminaButton.SetActive(false);
		startButton.SetActive(true);
	}

	public void GetStamina(){
		DialogWindowResult[] buttons = new DialogWindowResult[]{ DialogWindowResult.YES, DialogWindowResult.NO };

		if (GameState.Instance.mainMenuActive) {
			DialogWindowManager.Open (GameStrings.Get ("NOSTAMINA"), buttons, null, true, delegate(DialogWindowResult r) {
				if (r == DialogWindowResult.YES) {
					MenuUIManager.Instance.CloseObjectives ();
					MenuUIManager.Instance.OpenShopToProducts ();
				}
			});
		} else {
			DialogWindowManager.Open (GameStrings.Get ("ADFORSTAMINA"), buttons, null, true, delegate(DialogWindowResult r) {
				if (r == DialogWindowResult.YES) {
                    WatchAd();
				}
			});
		}
	}

    /// <summary>
    /// Starts the video and logs it to each enabled analytics service; the button swap waits for
    /// the CompletedAd notification, not this call.
    /// </summary>
    public void WatchAd() {
        AdsManager.Instance.ShowRewardVideoAd();

        if (GameParameters.Instance.flurryActive) {
            NerdFlurry.Instance.LogEvent("Watch_VideoAd_For_Stamina");
        }

        if (GameParameters.Instance.facebookAnalyticsActive)
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add(Facebook.Unity.AppEventParameterName.ContentType , "RewardVideo");
            parameters.Add("fb_level" , GameState.Instance.activeLevel);
            FBManager.Instance.LogAppEvent(Facebook.Unity.AppEventName.ViewedContent,1, parameters);
        }
    }

    void CompletedAd(){
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("fanFare", 1, null, 0.0f, "fanFare1");
        startButton.SetActive(true);
        staminaButton.SetActive(false);
    }

}
