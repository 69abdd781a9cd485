/*
 * Stages a lightning strike on a level module in answer to OnLightning. A strike happens only if
 * the player's distance time is in range and the module's surroundings pass the checks. Strike
 * hides some objects, shows others, shakes the camera and plays thunder, with debris and a
 * stronger shake following 1.9 seconds later. Once triggered, it ignores further lightning until
 * Reset runs from OnEnable, OnRespawn or OnMinigameEnd.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class LightningStrike : MonoBehaviour {
	public GameObject[] objsToHide;
	public GameObject[] objsToShow;
	public Point[] pointsToCheck;
	public Point[] pointsToCheckWhenReversed;
	public bool createNewInstaces;
	public float delay;
	
	public float triggerTimeMin = 1f;
	public float triggerTimeMax = 2f;

	public LevelModule levelModule;
	
	private CharacterMotor playerMotor;
	private bool triggered;
	private CameraShake camShake;
	/// <summary>
	/// This hides the inherited transform property and is cached in Awake.
	/// </summary>
	protected Transform transform;
	private LevelBuilder levelBuilder;


	void Awake() {
		transform = gameObject.transform;
		levelBuilder = Singlet<LevelBuilder>.Instance;
		playerMotor = Singlet<GameState>.Instance.playerMotor;
		GameObject camGO = GameObject.FindGameObjectWithTag("MainCamera");
		if (camGO != null) camShake = camGO.GetComponent<CameraShake>();
		if (levelModule == null) levelModule = gameObject.GetComponent<LevelModule>();
		// Prefab references are swapped for inactive instances under the reversable object, or
		// under this object if there is none. The flag is then cleared so that Strike and Reset
		// treat the array as ready instances.
		if (createNewInstaces) {
			for (int i = 0; i < objsToShow.Length; i++){
				objsToShow[i] = GameObject.Instantiate(objsToShow[i]) as GameObject;
				Transform go = objsToShow[i].transform;
				// if this is reversable, add the new object as a child of the reversable object
				if (levelModule.reversableObject != null) go.SetParent(levelModule.reversableObject, false);
				else go.SetParent(transform, false);
				// SetParent with false keeps the instance's local position values, and the
				// rotation is then reset to match its parent.
				go.localRotation = Quaternion.identity;
				objsToShow[i].SetActive(false);
			}
			createNewInstaces = false;
		}
		NotificationCenter.DefaultCenter.AddObserver(this, "OnLightning");
	}

	void OnEnable() {
		Reset();
	}

	void OnDisable() {
		CancelInvoke();
	}

	void OnLightning() {
		// if we've already triggered, ignore messages
		if (!triggered && !Singlet<GameState>.Instance.levelEnded) {
			if (delay > 0) Invoke("StrikeAtDistance", delay);
			else StrikeAtDistance();
		}
	}

	public void StrikeAtDistance() {
		float distance = playerMotor.GetDistanceTime(transform);
		// With the defaults of 1 to 2, distance times of 0.5 or 2.5 cancel the strike, while 1.5
		// goes ahead.
		if (distance > triggerTimeMax || distance < triggerTimeMin) return;
		int index = levelBuilder.GetActiveModuleIndex(levelModule.transform);
		// When reversed, every reversed check point must be active, and the module at the next
		// index must be neither an obstacle nor raised. The next module is checked only when it is
		// not the first or last active module.
		if (levelModule.reversed) {
			for (int i = 0; i < pointsToCheckWhenReversed.Length; i++){
				if (!pointsToCheckWhenReversed[i].pointActive) return;
			}
			index += 1;
			if (index > 0 && index < levelBuilder.activeModules.Count - 1){
				LevelModule previousMod = levelBuilder.GetActiveLevelModule(index);
				if (previousMod.obstacle || previousMod.appliedOffset.y > 0) return;
			}
		}
		else {
			// When not reversed, a raised module, a reversed neighbour that has its own
			// LightningStrike, or any inactive check point cancels the strike.
			if (levelModule.appliedOffset.y > 0) return;
			index -= 1;
			if (index > 0){
				LevelModule previousMod = levelBuilder.GetActiveLevelModule(index);
				if (previousMod.reversed && previousMod.GetComponent<LightningStrike>() != null) return;
			}
			for (int i = 0; i < pointsToCheck.Length; i++){
				if (!pointsToCheck[i].pointActive) return;
			}
		}
		
		Strike();
	}
	
	public void Strike() {
		for (int i = 0; i < objsToHide.Length; i++) {
			objsToHide[i].SetActive(false);
		}
		for (int i = 0; i < objsToShow.Length; i++) {
			// This branch runs only if createNewInstaces is still set when the strike happens,
			// since Awake clears it after making its own instances.
			if (createNewInstaces) {
				objsToShow[i] = GameObject.Instantiate(objsToShow[i]) as GameObject;
				Transform go = objsToShow[i].transform; 
				// if this is reversable, add the new object as a child of the reversable object
				if (levelModule.reversableObject != null) go.SetParent(levelModule.reversableObject, false);
				else go.SetParent(transform, false);
				go.localRotation = Quaternion.identity;
			}
			else {
				objsToShow[i].SetActive(true);
			}
		}
		if (camShake != null) camShake.Shake(0.3f, 0.001f);
		// ChimneyDown follows 1.9 seconds after the strike with a longer, stronger camera shake
		// and a debris sound.
		Invoke("ChimneyDown", 1.9f); 
		MasterAudio.PlaySound3DAtTransformAndForget("thunder", this.transform, 1, UnityEngine.Random.Range(0.9f, 1.1f));
		triggered = true;
		createNewInstaces = false;
		// The reset observers are added only once a strike has happened, and Reset removes them
		// again.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnMinigameEnd");
	}

	void ChimneyDown() {
		if (camShake != null) camShake.Shake(1.5f, 0.05f);
		MasterAudio.PlaySound3DAtTransformAndForget("debris", this.transform, 1, UnityEngine.Random.Range(0.9f, 1f));
	}

	void OnRespawn() {
		if (triggered) Reset();
	}
	
	void OnMinigameEnd() {
		if (triggered) Reset();
	}

	void Reset() {
		for (int i = 0; i < objsToHide.Length; i++){
			objsToHide[i].SetActive(true);
		}
		// While createNewInstaces is set, the array may still hold prefab references, so they are
		// not deactivated.
		if (!createNewInstaces){
			for (int i = 0; i < objsToShow.Length; i++){
				objsToShow[i].SetActive(false);
			}
		}
		// Observers are removed only when triggered is set, which matches where Strike added them.
		if (triggered) {
			NotificationCenter.DefaultCenter.RemoveObserver(this, "OnRespawn");
			NotificationCenter.DefaultCenter.RemoveObserver(this, "OnMinigameEnd");
			triggered = false;
		}
	}

}
