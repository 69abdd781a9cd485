/*
 * Drives the daily prize. Three seconds after Start, an entry animation plays and a bubble appears
 * 0.6 s later. A tap hides the prize, stores today's date and picks a weighted random item allowed
 * at the character's level. The item is spawned on layer 10, and MoveToPlayer runs a fixed timed
 * sequence before crediting it. GameStat rewards count up per frame through reflection in
 * CreditGameStats. Opening a window or a PauseGame or StartLevel notification clears the crediting
 * flag, which makes the count add the rest in one step.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using System.Reflection;
using UnityEngine;
using System.Collections;

public class UIDailyButton : UITapButton {
	public ParticleSystem fx;
	public Renderer itemRenderer;
	public Collider itemCollider;
	public GameObject bubble, backlightFx;
	public SurpriseItem[] items;
	/// <summary>
	/// True while CreditGameStats is counting up; setting it false makes the loop add the rest of
	/// the amount at once.
	/// </summary>
	public bool crediting = false;

	public CharacterInfoDisplay characterInfoDisplay;
	
	Animator anim;
	SurpriseItem winningItem;
	/// <summary>
	/// Running total of the amount CreditGameStats has already added.
	/// </summary>
	float credited;
	
	GameState gameState;
	
	protected override void Awake() {
		base.Awake();
		gameState = Singlet<GameState>.Instance;
	}
	
	void Start () {
		anim = GetComponent<Animator>();
		// PlayAnim is invoked by name after 3 seconds.
		Invoke("PlayAnim", 3.0f);
		
		if (bubble != null) { bubble.SetActive(false); }
		NotificationCenter.DefaultCenter.AddObserver(this, "PauseGame");
		NotificationCenter.DefaultCenter.AddObserver(this, "StartLevel");
		Singlet<MenuUIManager>.Instance.OnWindowOpened += OnWindowOpenedHander;
	}

	void OnWindowOpenedHander (string obj) {
		StopCrediting();
	}
	
	protected override void OnTap() {
		if (bubble != null) { bubble.SetActive(false); }
		
		if (fx == null) { fx = GetComponent<ParticleSystem>(); }
		fx.Emit(100);
		itemRenderer.enabled = false;
		itemCollider.enabled = false;

		if (MasterAudio.SoundsReady) { 
			MasterAudio.PlaySoundAndForget("dailyPrize");
		}
		
		// ToShortDateString formats local time in the current culture's short date pattern.
		PreviewLabs.PlayerPrefs.SetString("dailyPrizeLastPickupDate", System.DateTime.Now.ToShortDateString());

		if (items.Length > 0) {
			winningItem = GetWinningItem();
			
			// When no item is eligible, the tap ends here, without display and without analytics
			// logging.
			if (winningItem == null) {
				return;
			}

			DisplayItem(winningItem);
		}

		
		if (GameParameters.Instance.flurryActive) {
			NerdFlurry.Instance.LogEvent("DailyPrizePickedup", false);
		}
		
		if (GameParameters.Instance.facebookAnalyticsActive) {
			Singlet<FBManager>.Instance.LogAppEvent("daily_prize_pickedup", 1.0f);
		}
	}
	
	public void PlayAnim() {
		anim.SetTrigger("dailyPrizeEnter");
		
		if (MasterAudio.SoundsReady) {
			MasterAudio.PlaySound3DAtTransformAndForget("dailyPrizeAppear", transform);
		}
		
		Invoke("ShowBubble", 0.6f);
	}
	
	public void ShowBubble() {
		if (bubble != null) { bubble.SetActive(true); }
	}
	
	public int GetWinningIndex() {
		items.Shuffle();
		
		var indexes = new System.Collections.Generic.List<int>();

		// Each item whose activeLevel is at most the character level adds its own index weight
		// times. For example, weights 3 and 1 give the list [0,0,0,1], so the first item wins 3
		// times in 4. A weight of zero or less adds nothing.
		for (var i = 0; i < items.Length; ++i) {
			if (items[i].activeLevel <= Singlet<GameState>.Instance.characterLevel) {
				for (int j = 0; j < items[i].weight; ++j) {
					indexes.Add(i);
				}
			}
		}
		
		if (Debug.isDebugBuild) { Debug.Log("itemIndexes.Count: " + indexes.Count); }
		if (indexes.Count == 0) { return -1; }
		// Random.Range with integer bounds excludes the maximum, so every list entry can be
		// chosen.
		return indexes[Random.Range(0, indexes.Count)];
	}

	public SurpriseItem GetWinningItem(int idx = -1) {
		// A negative index means pick at random; any other index is used as given.
		if (idx < 0) {
			idx = GetWinningIndex();
		}
		
		return idx >= 0 ? items[idx] : null;
	}
	
	void CreditItem(SurpriseItem theItem) {
		switch (theItem.creditType) {
		case DataStorageType.GameStat:
			if (Debug.isDebugBuild) { Debug.Log("CREDIT GameStat"); }
			StartCoroutine(CreditGameStats(theItem));
			break;
		case DataStorageType.PlayerPref:
			if (Debug.isDebugBuild) { Debug.Log("CREDIT PlayerPrefs"); }
			// The stored int gets creditAmount truncated to int added to it, starting from 0 if
			// the key is missing. A field of "coins" then posts "UpdateCoins".
			PreviewLabs.PlayerPrefs.SetInt(theItem.creditField, PreviewLabs.PlayerPrefs.GetInt(theItem.creditField, 0) + (int) theItem.creditAmount);
			NotificationCenter.DefaultCenter.PostNotification(this, "Update" + CapitalizeFirstLetter(theItem.creditField));
			MasterAudio.PlaySoundAndForget("fanFare");
			break;
		case DataStorageType.Database:
			break;
		}
	}

	public void DisplayItem(SurpriseItem theItem) {
		// The item spawns half a unit above the root, rotated 180 degrees about y.
		var pos = transform.root.position + new Vector3(0f, 0.5f, 0);
		GameObject go = Instantiate(theItem.item, pos, Quaternion.Euler(0, 180, 0)) as GameObject;
		SetLayerRecursively(go, 10); // Set it to UI layer
		
		go.GetComponentInChildren<Animator>().SetTrigger("dailyPrizeFly");
		
		// The character info display is minimised only if it is currently expanded.
		if (characterInfoDisplay != null && !characterInfoDisplay.minimized) {
			characterInfoDisplay.ToggleMinimize();
		}
		
		StartCoroutine(MoveToPlayer(go));
	}

	public void DisplayItem(int index) {
		var item = GetWinningItem(index);
		if (item != null) {
			DisplayItem(item);
		}
	}

	public void SetLayerRecursively(GameObject obj, int layer) {
		obj.layer = layer;

		foreach (Transform child in obj.transform) {
			SetLayerRecursively(child.gameObject, layer);
		}
	}
	
	IEnumerator CreditGameStats(SurpriseItem theItem) {
		crediting = true;
		MasterAudio.PlaySoundAndForget("scorePop");
		
		int creditPerFrame = 5;
		
		// GetField finds a field of that name on the runtime type of gameStats. Its value may be a
		// plain int or an ObscuredInt, and it is written back as the same type.
		var creditField = gameState.gameStats.GetType().GetField(theItem.creditField);
		ObscuredInt newVal = 0;
		var currentValue = 0;
		bool primitiveType = creditField.GetValue(gameState.gameStats).GetType() != typeof(ObscuredInt);
		
		if (primitiveType) {
			currentValue = (int) creditField.GetValue(gameState.gameStats);
		} else {
			currentValue = ((ObscuredInt) creditField.GetValue(gameState.gameStats)).GetDecrypted();
		}
		
		// Adds 5 per frame and trims the last step. For creditAmount 12, the steps are 5 and 5,
		// then credited reaches 15, so the step becomes 5 - 3 = 2, for a total of 12.
		while (credited < theItem.creditAmount) {
			// Once crediting is cleared, the remainder is added in one write and the loop exits,
			// but Save below still runs.
			if (!crediting) {
				currentValue += (int)(theItem.creditAmount - credited);
				creditField.SetValue(gameState.gameStats, primitiveType ? (object) currentValue : (object) (ObscuredInt) currentValue);
				break;
			}
			credited += creditPerFrame;

			if (credited > theItem.creditAmount) { creditPerFrame -= (int)(credited - theItem.creditAmount); }
			currentValue += creditPerFrame;

			if (primitiveType) {
				creditField.SetValue(gameState.gameStats, currentValue);	
			} else {
				newVal = currentValue;
				creditField.SetValue(gameState.gameStats, newVal);
			}
			
			yield return null;
		}
		
		gameState.gameStats.Save();
		MasterAudio.StopAllOfSound("scorePop");
		crediting = false;
	}
	
	IEnumerator MoveToPlayer(GameObject go) {
		
		Animator itemAnimator = go.GetComponentInChildren<Animator>();
		Transform trans = go.GetComponentInChildren<Animator>().transform;
		
		// The waits of 1.55, 2.25, 0.275 and 0.25 seconds add up to about 4.3 s from spawn to
		// credit.
		yield return Yielders.Get(1.55f);
		
		if (backlightFx != null) {
			backlightFx = Instantiate(backlightFx, new Vector3(0, 1.3f, -10.5f), Quaternion.identity) as GameObject;
			backlightFx.layer = 10;
		}
		
		yield return Yielders.Get(2.25f);
		
		if (backlightFx != null) { Destroy(backlightFx); }
		
		yield return Yielders.Get(0.275f);
		
		// The button's own animator is stopped, and the particles burst where the item's animated
		// child is before the item is destroyed.
		anim.enabled = false;
		fx.transform.position = trans.position;
		fx.Emit(50);
		itemAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		
		Destroy(go);
		
		MasterAudio.PlaySoundAndForget("dailyPrize", 1f, 2f);
		
		yield return Yielders.Get(0.25f);
		
		// Credits the item chosen by the last tap.
		CreditItem(winningItem);
	}
	
	public void StopCrediting() {
		crediting = false;
	}

	string CapitalizeFirstLetter(string str) {
		// Needs at least one character, because an empty string makes Substring throw.
		return str.Substring(0,1).ToUpper() + str.Substring(1);
	}
	
	/// <summary>
	/// NotificationCenter calls these by their notification names, which were registered in Start.
	/// </summary>
	void PauseGame() { StopCrediting(); }
	void StartLevel() { StopCrediting(); }
}
