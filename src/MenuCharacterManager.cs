/*
 * Builds and runs a sideways-scrolling carousel of menu characters. Start reads visible characters
 * from the database, creates a tappable display copy of each, pads the list with blanks, and lays
 * them out around the selected one. Swipes call PanCharacters, which shifts every entry and wraps
 * it between two bounds. StopPanning damps the motion, snaps the nearest entry to x = 0 and, if
 * its name changed, despawns and respawns the full selected character. Panning, focusing and
 * unlocking share velocity, characterToFocus and selectedCharacterName.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using DarkTonic.MasterAudio;

[System.Serializable]
public class MenuCharacter {
	
	public Transform character;
	/// <summary>
	/// Comes from the CharacterActive column. IsCharacterLocked returns its negation, only active
	/// entries get a spotlight, and only an active selection is written to game state.
	/// </summary>
	public bool active;
	
	public MenuCharacter(Transform theCharacter, bool isActive) {
		character = theCharacter;
		active = isActive;
	}
}

public class MenuCharacterManager : Singlet<MenuCharacterManager> {
	
	public string selectedCharacterName;
	public CharacterInfoDisplay characterInfoBubble;
	
	public List<MenuCharacter> characterList = new List<MenuCharacter>();

	public Transform groupParent;
	
	/// <summary>
	/// Appended to database names to choose the menu prefab and stripped from instance names to get
	/// the name back. Unity names clones with "(Clone)" added, so lookups use LastIndexOf and
	/// StartsWith, not equality.
	/// </summary>
	public string nameSuffix = "HiRes";
	
	public GameObject spotLight;
	
	public bool selectedCharacterActive = true;
	
	public bool characterSpawned;
	
	GameObject selectedCharacter;
	int selectedCharacterIndex;
	
	public int charactersOnScreen = 5;
	public float characterSpacing = 0.5f;
	public float minScreenRatio = 0.75f;
	public float characterScale = 0.17f;
	
	bool stoppingSwipe = false;
	
	/// <summary>
	/// Sideways shift applied by each MoveCharacters call, in local units. Swipes set it,
	/// BeginStopping damps it, and CenterCharacter computes it.
	/// </summary>
	float velocity;
	
	/// <summary>
	/// Half of charactersOnScreen times spacing on each side of 0; an entry that leaves this range
	/// wraps to the other side.
	/// </summary>
	float minBound;
	float maxBound;
	Vector3 newPos;
	
	public float damping = 0.1f;
	
	/// <summary>
	/// Distance travelled since the last click sound.
	/// </summary>
	float clickInterval;
	
	/// <summary>
	/// The entry sitting at x = 0.
	/// </summary>
	Transform characterToFocus;
	
	public System.Action OnSpawn;
	public System.Action OnDespawn;

	IEnumerator centerCharacterCoroutine;
	IEnumerator beginStoppingCoroutine;
	
	void Start() {
		SQLite database = SqlUtils.OpenDB();
		// Only visible rows are read, in CharacterOrder, so the list index follows display order.
		SqliteDataReader cursor = database.ExecuteQuery("SELECT Character, CharacterActive FROM Characters WHERE CharacterVisible = 1 ORDER BY CharacterOrder");
		
		string characterName;
		Transform character;
		MenuCharacter menuCharacter;
		bool active;
		int i = 0;
		
		selectedCharacterName = GameState.Instance.selectedCharacter;
		
		if (groupParent == null) {
			groupParent = transform;
		}
		
		while (cursor.Read()) {
			
			characterName = cursor.GetString(0);

			active = cursor.GetBoolean(1);
			
			GameObject newCharacter = (GameObject)Instantiate(Resources.Load("Characters/" + characterName + nameSuffix));
			character = newCharacter.transform;

			menuCharacter = new MenuCharacter(character, active);
			characterList.Add(menuCharacter);
			
			character.parent = groupParent;
			
			// The collider and kinematic rigidbody let tap raycasts hit the character without
			// physics moving it.
			BoxCollider collider = newCharacter.AddComponent<BoxCollider>();
			collider.center = new Vector3(0, 1, 0);
			collider.size = new Vector3(2, 2, 1);


			UICharacterButton uiButton;

			Rigidbody rigidbody = newCharacter.AddComponent<Rigidbody>();
			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;

			uiButton = newCharacter.AddComponent<UICharacterButton>();
			uiButton.character = character;

			// A random start time keeps the idle animations from playing in step.
			newCharacter.GetComponent<Animator>().Play("menuIdle", 0, Random.Range(0f, 1f));

			// If no row matches the saved name, selectedCharacterIndex stays 0.
			if (characterName == selectedCharacterName) {
				selectedCharacterIndex = i;
			}

			if (active) {
				AddCharacterSpotlight(character);
			}

			i++;
		}
		
		// The template light is hidden once the clones exist; AddCharacterSpotlight activates each
		// clone.
		spotLight.SetActive(false);

		cursor.Close();
		cursor = null;
		
		int numCharacters = i;
		
		// Padding gives the wrap enough entries: 3 rows with charactersOnScreen 5 add 2 blanks.
		// Blanks are inactive and lack the suffix, so BeginStopping never selects them.
		if (charactersOnScreen > numCharacters) {
			for (i = 0; i < (charactersOnScreen - numCharacters); i++) {

				character = ((GameObject)Instantiate(Resources.Load("Characters/" + "blankCharacter"))).transform;
				menuCharacter = new MenuCharacter(character, false);
				characterList.Add(menuCharacter);
			
				character.parent = groupParent;
			}
		}
		
		float screenRatio = ScreenSpace.GetScreenRatio();
		// Example: ratio 0.6 with a minimum of 0.75 scales spacing by 0.8, so 0.5 becomes 0.4.
		if (screenRatio < minScreenRatio) {
			characterSpacing *= screenRatio / minScreenRatio;
		}

		// Example: 5 × 0.5 / 2 = 1.25, giving a band from −1.25 to 1.25 that is five slots wide.
		maxBound = charactersOnScreen * characterSpacing / 2f;
		minBound = -maxBound;
		
		NotificationCenter.DefaultCenter.AddObserver(this, "OnUnlockCharacterComplete");
		
		// The full character appears 0.7 s later; OnDisable cancels this if the object is disabled
		// first.
		Invoke("SpawnSelectedCharacter", 0.7f);

		ArrangeCharacters();

		// LevelUpCharacter runs after the next spawn and then unsubscribes itself.
		if (GameState.Instance.levelingUp) {
			OnSpawn += LevelUpCharacter;
		}
	}

	void OnDisable() {
		CancelInvoke();
	}

	// position surrounding characters relative to the selected character
	public void ArrangeCharacters() {
		
		int step = 0;
		int characterCount = characterList.Count;
		// Example: 5 on screen gives 2 slots on each side of the centre.
		int maxSteps = (charactersOnScreen - 1) / 2;
		
		for(int i = 0; i < characterCount; i++) {
			
			// Steps outside ±maxSteps are shifted by the count. With 7 entries and selected index
			// 1, entry 6 has step 5, which becomes −2, and entry 4 has step 3, which becomes −4;
			// MoveCharacters later wraps any x outside the band.
			step = i - selectedCharacterIndex;
			if(step < -maxSteps) {
				step += characterCount;
			} else if(step > maxSteps) {
				step -= characterCount;
			}

			// x is −step × spacing, so higher indexes sit at negative x.
			characterList[i].character.localPosition = new Vector3(-step * characterSpacing, -0.157f, 0.5f);
			characterList[i].character.localScale = Vector3.one * characterScale;
			
			if (step == 0) {
				characterToFocus = characterList[i].character;
			}
		}
	}
	
	public void SpawnSelectedCharacter() {
		if (Debug.isDebugBuild) {
			Debug.Log("instantiate: Characters/" + selectedCharacterName + nameSuffix);
		}

		SpawnCharacter(selectedCharacterName + nameSuffix);
	}
	
	public void SpawnCharacter(string characterName) {
		// The full character is a separate object at z −15, tagged Player and given a menu motor;
		// OnSpawn listeners run after it exists.
		selectedCharacter = (GameObject)Instantiate(Resources.Load("Characters/" + characterName));
		selectedCharacter.AddComponent<CharacterMotorMenu>();
		selectedCharacter.transform.position = new Vector3(0, 0, -15);
		selectedCharacter.tag = "Player";
		
		characterSpawned = true;
		
		if (OnSpawn != null) {
			OnSpawn();
		}
	}
	
	public void DespawnCharacter() {
		// Listeners run while the old character still exists.
		if (OnDespawn != null) {
			OnDespawn();
		}

		if (selectedCharacter != null) {
			Destroy(selectedCharacter);
		}
	}

	public void PanCharacters(float swipeSpeed) {
		velocity = swipeSpeed;
		
		MoveCharacters();
	}

	void MoveCharacters() {
		for (int i = 0; i < characterList.Count; i++) {
			newPos = characterList[i].character.localPosition - new Vector3(velocity, 0f, 0f);
		
			if (newPos.x < minBound) {
				// Wrapping adds or subtracts the band width. With bounds ±1.25, x −1.3 becomes 2.5
				// − 1.3 = 1.2.
				newPos.x = maxBound - minBound + newPos.x;
			} else if (newPos.x > maxBound) {
				newPos.x = minBound - maxBound + newPos.x;
			}
		
			characterList[i].character.localPosition = newPos;
		}
		
		// A click plays once half a spacing of travel has built up. The check runs before this
		// call's distance is added, so the sound lags one call.
		if (clickInterval >= characterSpacing * 0.5f) {
			MasterAudio.PlaySoundAndForget("click");
			clickInterval = 0.0f;
		}
		
		clickInterval += Mathf.Abs(velocity);
	}

	public void StopPanning() {
		// A new release restarts the deceleration instead of running a second one alongside it.
		if (stoppingSwipe && beginStoppingCoroutine != null) {
			StopCoroutine(beginStoppingCoroutine);
		}

		beginStoppingCoroutine = BeginStopping();
		StartCoroutine(beginStoppingCoroutine);
	}
	
	IEnumerator BeginStopping() {
		stoppingSwipe = true;
		string newCharacterName = selectedCharacterName;
		bool newCharacterActive = selectedCharacterActive;
		
		while (Mathf.Abs(velocity) > 0.001f) {
			MoveCharacters();
			
			// Each frame keeps (1 − damping) of the speed, so damping 0.1 keeps 0.9 of it. The
			// loop ends once the speed is below 0.001.
			velocity -= velocity * damping;
			
			yield return null;
		}
		
		// Starting at one spacing, the search keeps the smallest x by magnitude; moving by it
		// lands that entry on 0. Example: nearest x = 0.2 gives velocity 0.2, so x becomes 0.
		velocity = characterSpacing;

		for (int i = 0; i < characterList.Count; i++) {
			if (Mathf.Abs(characterList[i].character.localPosition.x) < Mathf.Abs(velocity)) {
				velocity = characterList[i].character.localPosition.x;
			}
		}

		MoveCharacters();

		for (int i = 0; i < characterList.Count; i++) {
			Vector3 pos = characterList[i].character.localPosition;

			// An exact compare works because the entry's x had itself subtracted.
			if (pos.x.Equals(0.0f)) {
				int index = characterList[i].character.name.LastIndexOf(nameSuffix);
				
				// A blank has no suffix, so the previous name and state are kept and no switch
				// follows.
				if (index >= 0) {
					newCharacterName = characterList[i].character.name.Substring(0, index);
					
					if (Debug.isDebugBuild) {
						Debug.Log("newCharacterName: " + newCharacterName);
					}

					newCharacterActive = characterList[i].active;
					
					characterToFocus = characterList[i].character;
				}
			}
		}
		
		stoppingSwipe = false;

		yield return Yielders.Get(0.1f);
		
		// A switch happens only when the centred character changed; SwitchCharacter saves the
		// choice only if that character is active.
		if (selectedCharacterName != newCharacterName) {
			selectedCharacterName = newCharacterName;
			selectedCharacterActive = newCharacterActive;

			SwitchCharacter();
		}
	}

	void SwitchCharacter() {
		DespawnCharacter();
		
		if (selectedCharacterActive) {
			GameState.Instance.SetCharacter(selectedCharacterName);
		}
		
		SpawnSelectedCharacter();
	}

	public void FocusOnCharacter(Transform character) {
		if (centerCharacterCoroutine != null) {
			StopCoroutine(centerCharacterCoroutine);
		}
		
		centerCharacterCoroutine = CenterCharacter(character);
		StartCoroutine(centerCharacterCoroutine);
	}

	IEnumerator CenterCharacter(Transform character) {
		// Refocusing the entry that is already centred does nothing.
		if (characterToFocus == character) {
			yield break;
		}

		float t = 0.0f;
		Vector3 pos = character.localPosition;
		// Set at the start so a second call for the same character stops early.
		characterToFocus = character;

		while (t < 1.0f) {
			// t grows at twice the frame time, so the move lasts about half a second.
			t += Time.deltaTime * 2.0f;
			
			if (t > 1.0f) t = 1.0f;
			
			// velocity is current x minus the eased target, so MoveCharacters puts the character
			// on the target. Example: start 1.0 at t = 0.5 with a linear ease targets 0.5.
			// StopPanning then snaps it and picks the selection.
			velocity = -(Mathf.Lerp(pos.x, 0.0f, Utils.Ease(t, EaseType.InOut)) - character.localPosition.x);
			
			MoveCharacters();
			
			yield return null;
		}

		StopPanning();
	}

	public Transform GetCharacter(string characterName) {
		MenuCharacter menuCharacter = GetMenuCharacter(characterName);

		if (menuCharacter != null) {
			return menuCharacter.character;
		}
		
		return null;
	}
	
	public MenuCharacter GetMenuCharacter(string characterName) {

		for (int i = 0; i < characterList.Count; i++) {
			// Prefix match, so the "(Clone)" ending is ignored; the first match wins.
			if (characterList[i].character.name.StartsWith(characterName + nameSuffix, System.StringComparison.Ordinal)) {
				return characterList[i];
			}
		}
		
		return null;
	}
	
	public MenuCharacter GetMenuCharacter(Transform character) {

		for (int i = 0; i < characterList.Count; i++) {
			if (characterList[i].character == character) {
				return characterList[i];
			}
		}
		
		return null;
	}

	public int GetMenuCharacterIndex(Transform character) {

		for (int i = 0; i < characterList.Count; i++) {
			if (characterList[i].character == character) {
				return i;
			}
		}
		
		return -1;
	}

	public bool IsCharacterLocked(string characterName) {
		return IsCharacterLocked(GetCharacter(characterName));
	}

	/// <summary>
	/// A null transform, as from an unknown name, counts as unlocked.
	/// </summary>
	public bool IsCharacterLocked(Transform character) {
		if (character != null) {
			return !GetMenuCharacter(character).active;
		}
		
		return false;
	}
	
	void OnUnlockCharacterComplete(Notification charInfo = null) {
		
		// find character via event
		MenuCharacter menuCharacter = null;
		
		// The notification's "character" entry names the character; without a notification, the
		// centred entry is unlocked.
		if (charInfo != null) {
			menuCharacter = GetMenuCharacter((string)charInfo.data["character"]);
		} else {
			// should be centered character
			menuCharacter = GetMenuCharacter(characterToFocus);
		}
		
		// set active state
		if (menuCharacter == null) {
			return;
		}
		
		menuCharacter.active = true;
		
		selectedCharacterActive = true;
		
		// Writes selectedCharacterName, not the looked-up entry's name, to game state.
		GameState.Instance.SetCharacter(selectedCharacterName);
		
		// add spotlight
		AddCharacterSpotlight(menuCharacter.character);

		MasterAudio.PlaySoundAndForget("fanFare", 1f, null, 0f, "fanFare1");
		
		characterInfoBubble.Refresh();
		
		FocusOnCharacter(menuCharacter.character);

		string characterNameString = selectedCharacterName;
		
		SQLite database = SqlUtils.OpenDB();
		// Single quotes are doubled so the name forms one SQL string literal. The display name
		// replaces the internal one when a row is found.
		SqliteDataReader cursor = database.ExecuteQuery("SELECT CharacterName FROM Characters WHERE Character = '" + (selectedCharacterName ?? string.Empty).Replace("'", "''") + "'");
		if (cursor.Read()) {
			characterNameString = cursor.GetString(0);
		}

		cursor.Close();
		cursor = null;
		
		Dictionary<string, string> fbParams = new Dictionary<string, string>();
		fbParams.Add("Character", characterNameString);
		NerdFlurry.Instance.LogEvent("Unlock_Character", fbParams);
	}
	
	void AddCharacterSpotlight(Transform characterTransform) {
		GameObject newSpotLightObj = (GameObject)Instantiate(spotLight, characterTransform.position, characterTransform.rotation);
		Transform newSpotLight = newSpotLightObj.transform;
		// SetParent keeps world scale by default. Putting the original local scale back makes the
		// light scale with the small character scale.
		Vector3 lightScale = newSpotLight.localScale;
		
		newSpotLight.SetParent(characterTransform);
		newSpotLight.localPosition = new Vector3(0f, 0.8f, -0.4f);
		newSpotLight.localScale = lightScale;
		
		newSpotLightObj.SetActive(true);
	}

	Transform GetCharacterAtIndex(int index) {
		int characterCount = characterList.Count;

		// C# % keeps the sign: with 7 entries, −1 stays −1 and then becomes 6, while 7 becomes 0.
		index = index % characterCount;

		if (Debug.isDebugBuild) {
			Debug.Log("Character Index : " + index);
		}

		if (index >= characterCount) {
			index -= characterCount;
		} else if (index < 0) {
			index = (characterCount) + index;
		}
		
		return characterList[index].character;
	}

	public void FocusOnNextCharacter() {
		int characterIndex = GetMenuCharacterIndex(characterToFocus);
		FocusOnCharacter(GetCharacterAtIndex(characterIndex + 1));
	}
	
	public void FocusOnPreviousCharacter() {
		int characterIndex = GetMenuCharacterIndex(characterToFocus);
		FocusOnCharacter(GetCharacterAtIndex(characterIndex - 1));
	}

	public void HighlightCharacterInfo() {
		// The info bubble animates only while the selection is locked.
		if (!selectedCharacterActive && characterInfoBubble != null) {
			characterInfoBubble.PlayFocusAnim();
		}
	}

	public void DisableCharactersSelection() {
		for (int i = 0; i < characterList.Count; i++) {
			// Turning colliders off stops tap raycasts from reaching the characters.
			characterList[i].character.GetComponent<Collider>().enabled = false;
		}
	}

	public void EnableCharactersSelection() {
		for (int i = 0; i < characterList.Count; i++) {
			characterList[i].character.GetComponent<Collider>().enabled = true;
		}
	}

	void LevelUpCharacter() {
		OnSpawn -= LevelUpCharacter;
		NotificationCenter.DefaultCenter.PostNotification(this, "LevelUpCharacter");
	}

}
