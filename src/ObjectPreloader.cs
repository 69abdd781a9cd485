/*
 * Covers the screen with a progress bar while the level managers fill their pools, then warms up
 * extra objects, materials and font textures. Awake registers for pause and unpause notifications,
 * finds missing managers by tag or type, and optionally starts Preload. Preload attaches to the UI
 * camera or the main camera, waits out pauses and interstitial ads, and tracks pooling progress.
 * It skips the warm-up when the last game flow action was PlayAgain. Finally it marks the level
 * loaded, enables the player's audio listener, posts PreloadComplete and destroys its own object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectPreloader : MonoBehaviour {
	public Transform screenCover;
	public UnityEngine.UI.Slider progressBar;
	private float progress;

	public ObstacleManager obstacleManager;
	public PickupItemManager pickupItemManager;
	public PropManager propManager;
	public PowerUpManager powerUpManager;
	public PropLayoutManager propLayoutManager;
	public GameManager gameManager;

	public GameObject[] additionalObjects;
	public Material[] additionalMaterials;
	public Renderer materialModel;

	public bool cacheFonts;
	public CacheFont[] fonts;

	public bool runOnAwake = true;

	public bool paused = false;
	public bool preloading = false;

	private Camera cam;
	private Transform camTrans;

	public System.Action OnComplete;

	void Awake(){
		NotificationCenter.DefaultCenter.AddObserver(this, "PausePreloader");
		NotificationCenter.DefaultCenter.AddObserver(this, "UnpausePreloader");
		if(obstacleManager == null){
			obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
		}
		if(pickupItemManager == null){
			pickupItemManager = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();
		}
		if(propManager == null){
			GameObject propManagerObj = GameObject.FindGameObjectWithTag("PropManager");
			if(propManagerObj != null){
				propManager = propManagerObj.GetComponent<PropManager>();
			}
		}
		if(powerUpManager == null){
			GameObject powerManagerObj = GameObject.FindGameObjectWithTag("PowerUpManager");
			if(powerManagerObj != null){
				powerUpManager = powerManagerObj.GetComponent<PowerUpManager>();
			}
		}
		if(gameManager == null){
			GameObject gameManagerObj = GameObject.FindGameObjectWithTag("ProgressManager");
			if(gameManagerObj != null){
				gameManager = gameManagerObj.GetComponent<GameManager>();
			}
		}
		if(propLayoutManager == null){
			propLayoutManager = GameObject.FindObjectOfType<PropLayoutManager>();
		}
		if(runOnAwake){
			StartPreload();
		}
	}

	void OnDisable () {
		preloading = false;
	}
	
	/// <summary>
	/// The preloading flag keeps a second run from starting while one is underway.
	/// </summary>
	public void StartPreload () {
		if(!preloading)
			StartCoroutine(Preload());
	}
	
	private IEnumerator Preload () {
		preloading = true;
		if(cam == null){
			GameObject UICamObj = GameObject.FindGameObjectWithTag("UICamera");
			if(UICamObj != null){
				cam = UICamObj.GetComponent<Camera>();
			} else {
				cam = Camera.main;
				// Without a UI camera, the cover is moved to layer 0.
				screenCover.gameObject.layer = 0;
			}
		}
		camTrans = cam.transform;

		transform.SetParent(camTrans, false);
		transform.localPosition = Vector3.zero;

		// Scales the cover to the camera's world-space width and height so it fills the view.
		screenCover.localScale = new Vector3(ScreenSpace.GetWorldWidth(cam), ScreenSpace.GetWorldHeight(cam), 1);

		// Read up front to decide below whether the warm-up steps run.
		int lastFlowAction = PreviewLabs.PlayerPrefs.GetInt("lastGameFlowAction");

		if(Debug.isDebugBuild) Debug.Log("<b>STARTING YIELD 1 - timescale: " + Time.timeScale + "</b>");
		yield return null;
		if(Debug.isDebugBuild) Debug.Log("<b>PASSED YIELD 1 - timescale: " + Time.timeScale + "</b>");
		while(paused || Singlet<AdsManager>.Instance.showingInterstitial){yield return null;}
		if(Debug.isDebugBuild) Debug.Log("<b>PASSED YIELD 2 - timescale: " + Time.timeScale + "</b>");

		// Example: 4 pools busy at first with 1 still busy gives progress (4 - 1) / 4 = 0.75. If
		// none are busy at the start, the loop is skipped and the bar goes straight to 1 without
		// dividing by zero.
		int poolsInProgress = PoolingInProgress();
		int numPools = poolsInProgress;

		while(poolsInProgress > 0){
			poolsInProgress = PoolingInProgress();
			progress = (float)(numPools - poolsInProgress) / (float)numPools;
			progressBar.value = progress;
			yield return null;
		}
		progressBar.value = 1;
		
		if(Debug.isDebugBuild) Debug.Log("FINISHED POOLING OBJECTS - paused: " + paused);
		

		if(lastFlowAction != (int)GameFlowAction.PlayAgain){
			if(additionalObjects.Length > 0){
				for(int i = 0; i < additionalObjects.Length; i++){
					// Each prefab is spawned 5 units ahead, kept for one frame, then destroyed;
					// the array slots are replaced by the clones, which is what gets destroyed.
					additionalObjects[i] = (GameObject)Instantiate(additionalObjects[i], new Vector3(0, 0, 5.0f), Quaternion.identity);
				}
				yield return null;
				for(int i = additionalObjects.Length-1; i >= 0; i--){
					Destroy(additionalObjects[i]);
				}
			}
			if(Debug.isDebugBuild) Debug.Log("FINISHED PRELOADING ADDITIONAL OBJECTS - paused: " + paused);
			yield return null;
			
			if(Debug.isDebugBuild) Debug.Log("LOADING ADDITIONAL MATERIALS - paused: " + paused);
			foreach(Material mat in additionalMaterials){
				if(Debug.isDebugBuild) Debug.Log("Assigning Mat: " + mat.name);
				// Each material stays on the model for one frame before the next one replaces it.
				materialModel.sharedMaterial = mat;
				yield return null;
			}
			if(Debug.isDebugBuild) Debug.Log("DONE LOADING ADDITIONAL MATERIALS - paused: " + paused);

			if(cacheFonts){

				if(Debug.isDebugBuild) Debug.Log("CACHING FONTS - paused: " + paused);
				for(int i = 0; i < fonts.Length; i++){
					// Requests every listed glyph of each configured font, at its size and style,
					// into the font texture.
					fonts[i].font.RequestCharactersInTexture(fonts[i].glyphs, fonts[i].size, fonts[i].style);
				}
				yield return null;
				
				if(Debug.isDebugBuild) Debug.Log("CACHING FONTS FOR LOCALIZED TEXT - paused: " + paused);
				LocalizedString[] locStrings = (FindObjectsOfType<LocalizedString>());
				for(int i = 0; i < locStrings.Length; i++){
					// Each localized Text requests its looked-up string, or its current text if
					// the lookup is empty, in its font group's font at the Text's own size and
					// style.
					if(locStrings[i] != null && !string.IsNullOrEmpty(locStrings[i].key)){
						UnityEngine.UI.Text text = locStrings[i].GetComponent<UnityEngine.UI.Text>();
						
						string textStr = GameStrings.Get(locStrings[i].key);
						if(text != null){
							if(string.IsNullOrEmpty(textStr)){
								textStr = text.text;
							}
							LanguageFont lanFont = Singlet<GameFonts>.Instance.Get(locStrings[i].fontGroup);
							lanFont.font.RequestCharactersInTexture(textStr,
							                                        text.fontSize, text.fontStyle);
						}
					}
				}
				yield return null;
			}
		}

		if(Debug.isDebugBuild) Debug.Log("DONE CACHING FONTS - paused: " + paused);

		if(Debug.isDebugBuild) Debug.Log("WAITING FOR INTERSTITIAL TO CLOSE IF OPEN - paused: " + paused);
		// A second wait so completion never happens while paused or while an interstitial is
		// showing.
		while(paused || Singlet<AdsManager>.Instance.showingInterstitial){yield return null;}
		if(Debug.isDebugBuild) Debug.Log("DONE WAITING FOR INTERSTITIAL - paused: " + paused);

		// A forced garbage collection runs one frame before the level is marked loaded.
		System.GC.Collect();
		yield return null;
		Singlet<GameState>.Instance.levelLoaded = true;
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		// Requires a Player-tagged object with an AudioListener in its children.
		player.GetComponentInChildren<AudioListener>().enabled = true;

		yield return null;

		// Posted only after the listener is enabled and a further frame has passed.
		NotificationCenter.DefaultCenter.PostNotification(this, "PreloadComplete");

		if(Debug.isDebugBuild) Debug.Log("FINISHED PRELOADING!! DELETING OBJECT..");
		preloading = false;
		Destroy(gameObject);
	}

	/// <summary>
	/// Counts managers still pooling. The level builder, obstacle and pickup managers are always
	/// checked, the others only when found, so the result runs from 0 to 7.
	/// </summary>
	int PoolingInProgress(){
		int inProgress = 0;
		if(Singlet<LevelBuilder>.Instance.pooling){
			inProgress++;
		}
		if(obstacleManager.pooling){
			inProgress++;
		}
		if(pickupItemManager.pooling){
			inProgress++;
		}
		if(propManager != null){
			if(propManager.pooling){
				inProgress++;
			}
		}
		if(powerUpManager != null){
			if(powerUpManager.pooling){
				inProgress++;
			}
		}
		if(gameManager != null){
			if(gameManager.pooling){
				inProgress++;
			}
		}
		if(propLayoutManager != null){
			if(propLayoutManager.pooling){
				inProgress++;
			}
		}
		return inProgress;
	}
	
	private void PausePreloader(){
		paused = true;
		if(Debug.isDebugBuild) Debug.Log("PAUSE PRELOADER");
	}
	private void UnpausePreloader(){
		paused = false;
		if(Debug.isDebugBuild) Debug.Log("UNPAUSE PRELOADER");
	}
}
