/*
 * Plays the intro cinematic and then hands off to the Menu scene. Awake records the screen size,
 * reads whether the intro was seen before, freezes the animators and starts Init. Init sets up
 * parameters and shader globals over two frames and then calls StartIntro. StartIntro schedules
 * the music, the end of the skip window, the exit animation and the camera transition with Invoke,
 * and starts StartMenu after menuStartDelay. ListenForTap runs alongside; on a touch it cancels
 * that schedule and leaves through the transition or goes straight to StartMenu, which saves prefs
 * and activates or loads Menu.
 */
using UnityEngine;
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IntroController : MonoBehaviour {
	public CharacterMotorMenu charMotor;
	public Behaviour[] animators;
	public CameraFade cameraFade;
	public GameObject uiCanvas;
	public AudioSource voiceOver;
	public float musicDelay;
	public float voDelay;
	public float exitAnimDelay;
	public float menuStartDelay;
	public bool cacheFonts = true;
	public UICameraMask cameraTransition;
	public GameObject tapToSkipText;
	public Transform city;
	public CacheFont[] fonts;
	
	Vector3 cityPos;
	AsyncOperation asyncOp;
	/// <summary>
	/// True when the intro has been played before; ListenForTap later sets it for every player, and
	/// DisallowSkip or PlayExit clears it, which ends the tap loop.
	/// </summary>
	bool canSkipIntro = false;
	bool asyncLoadStarted = false;
	/// <summary>
	/// Set when a StartMenu run begins, so the running one can be stopped before another is
	/// started.
	/// </summary>
	bool startingMenu = false;
	public Action OnInitComplete;
	IEnumerator startMenuCoroutine;

	void Awake() {
		PreviewLabs.PlayerPrefs.SetInt("screenWidth", Screen.width);
		PreviewLabs.PlayerPrefs.SetInt("screenHeight", Screen.height);

		canSkipIntro = PreviewLabs.PlayerPrefs.GetBool("introPlayed", false);

		foreach (var a in animators) {
			a.enabled = false;
		}

		if (tapToSkipText != null) {
			tapToSkipText.SetActive(false);
		}

		if (cameraTransition != null) {
			cameraTransition.gameObject.SetActive(false);
		}

		// The original city position is kept so Init can move the city away for one frame and then
		// restore it.
		cityPos = city.position;
		StartCoroutine(Init());
	}

	void OnDisable() {
		// Cancels only the pending Invoke calls scheduled by StartIntro; coroutines keep running.
		CancelInvoke();
	}

	void StartIntro() {
		if (Debug.isDebugBuild) Debug.Log("Starting Intro");

		StartCoroutine(ListenForTap());

		foreach (var a in animators) {
			a.enabled = true;
		}

		Invoke("PlayMusic", musicDelay);
		Invoke("DisallowSkip", exitAnimDelay);
		Invoke("PlayExit", exitAnimDelay);
		if (cameraTransition != null) {
			// Times the transition to end 0.3 s before StartMenu fires: with menuStartDelay 10 and
			// duration 2 it starts at 7.7 s and ends at 9.7 s.
			Invoke("PlayCameraTransition", menuStartDelay - (cameraTransition.duration + 0.3f));
		}
		// Stops an earlier StartMenu run so only one delayed menu start is pending.
		if (startingMenu && startMenuCoroutine != null) {
			StopCoroutine(startMenuCoroutine);
		}
		startMenuCoroutine = StartMenu(menuStartDelay);
		StartCoroutine(startMenuCoroutine);

		if (voiceOver != null) {
			voiceOver.PlayDelayed(voDelay);
		}
	}

	IEnumerator ListenForTap() {
		if (Debug.isDebugBuild) Debug.Log("ListenForTap");

		// No skip is possible in the first two seconds; returning players then also wait for any
		// database update before the skip prompt appears.
		yield return Yielders.Get(2f);

		bool skip = false;
		if (canSkipIntro && Singlet<UpdateManager>.IsReady()) {
			while (Singlet<UpdateManager>.Instance.isUpdatingDb) {
				yield return null;
			}
		}

		if (Debug.isDebugBuild) Debug.Log("Done updating DB");

		if (canSkipIntro && tapToSkipText != null) {
			tapToSkipText.SetActive(true);
		}

		// From here any player can skip by touch, although only returning players saw the prompt;
		// the loop ends once DisallowSkip or PlayExit clears the flag.
		canSkipIntro = true;
		
		while (canSkipIntro) {
			skip = Input.touchCount > 0;

			if (skip) {
				tapToSkipText.GetComponent<Text>().text = GameStrings.Get("LOADING");

				// Every AudioSource in the scene is muted, and the scheduled invokes and the menu
				// timer are cancelled, so nothing from the normal timeline fires after a skip.
				AudioSource[] audios = FindObjectsOfType<AudioSource>();

				for (var i = 0; i < audios.Length; i++) {
					audios[i].mute = true;
				}
				
				CancelInvoke();

				if (startingMenu && startMenuCoroutine != null) {
					StopCoroutine(startMenuCoroutine);
				}

				if (uiCanvas != null) {
					uiCanvas.SetActive(false);
				}

				LoadMenu();

				if (cameraTransition != null) {
					cameraTransition.gameObject.SetActive(true);
					MasterAudio.FadeAllPlaylistsToVolume(0f, cameraTransition.duration);
					// The menu starts only when the transition ends, through OnTransitionEnd;
					// playlists fade to silence over the same duration.
					cameraTransition.OnEnd += OnTransitionEnd;
					cameraTransition.PlayTransition();
				} else {
					startMenuCoroutine = StartMenu();
					StartCoroutine(startMenuCoroutine);
				}
				
				yield break;
			}

			yield return null;
		}
	}

	IEnumerator Init() {
		yield return null;

		// GameParameters falls back to defaults here if nothing created it earlier.
		if (!GameParameters.hasInstance) {
			GameParameters.InitDefault();
			if (Debug.isDebugBuild) Debug.Log("IntroController: Inited GameParameters");
		}

		if (GameParameters.Instance.appLovinActive) {
			AppLovin.InitializeSdk();
		}

		if (Debug.isDebugBuild) Debug.Log("Setting Curved Shader curvature");

		Shader.SetGlobalVector("_QOffset", GameParameters.Instance.worldCurveOffset);
		Shader.SetGlobalFloat("_Dist", GameParameters.Instance.worldCurveDistance);

		// The city is moved to (30, 30, 300) for one frame and is back in place before the intro
		// starts.
		city.position = new Vector3(30, 30, 300);

		yield return null;

		city.position = cityPos;

		if (OnInitComplete != null) {
			OnInitComplete();
		}

		StartIntro();
	}

	IEnumerator CacheFonts() {
		string language = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
		
		// Pre-renders glyphs into the font textures for every language except Korean, Japanese,
		// Russian and any Chinese variant; a font with a group first takes the localized font once
		// GameFonts has finished loading.
		if (cacheFonts && language != "ko" && language != "ja" && language != "ru" && !language.StartsWith("zh", StringComparison.Ordinal)) {
			LanguageFont charsFont;
			
			foreach (var font in fonts) {
				if (!string.IsNullOrEmpty(font.fontGroup)) {
					charsFont = Singlet<GameFonts>.Instance.Get(font.fontGroup);
					while(Singlet<GameFonts>.Instance.isLoadingFonts) {
						yield return null;
					}
					
					if (charsFont != null && charsFont.font != null) {
						font.font = charsFont.font;
					}
				}

				if (font.font != null) {
					font.font.RequestCharactersInTexture(font.glyphs, font.size, font.style);
				}
			}
		}
	}

	IEnumerator LoadMenu() {
		// allow the sound to finish the last 10 seconds
		// after that time, start loading the menu scene
		yield return Yielders.Get(10f);

		// Preloads Menu without activating it; StartMenu reads asyncLoadStarted to either release
		// this load or load Menu synchronously.
		asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Menu");
		asyncOp.allowSceneActivation = false;
		asyncLoadStarted = true;
	}

	void PlayExit() {
		// Ends the skip window before the exit animation starts.
		canSkipIntro = false;
		charMotor.StartLevel();
	}

	void FadeOut() {
		cameraFade.FadeOut(1f, 0.3f);
	}
	
	void PlayMusic() { 
		if (Debug.isDebugBuild) Debug.Log("PlayMusic");
		MasterAudio.TriggerPlaylistClip("SGPrologue");
	}

	void OnTransitionEnd() {
		// Unsubscribes first so a later transition end does not start the menu a second time.
		cameraTransition.OnEnd -= OnTransitionEnd;

		startMenuCoroutine = StartMenu();
		StartCoroutine(startMenuCoroutine);
	}

	IEnumerator StartMenu(float delay = 0f) {
		startingMenu = true;
		if (delay > 0f) {
			yield return Yielders.Get(delay);
		}

		// Waits for any database update in progress so it finishes before the scene changes.
		if (Singlet<UpdateManager>.IsReady()) {
			while(Singlet<UpdateManager>.Instance.isUpdatingDb) {
				yield return null;
			}
		}

		MasterAudio.StopEverything();
		
		if (Debug.isDebugBuild) Debug.Log("Stopped all sound");
		
		if (Debug.isDebugBuild) Debug.Log("Saving PlayerPrefs");
		// toMenuFrom is stored as 0 and flushed to storage before the scene changes.
		PreviewLabs.PlayerPrefs.SetInt("toMenuFrom", 0);
		PreviewLabs.PlayerPrefs.Flush();

		if (Debug.isDebugBuild) Debug.Log("Finished Saving PlayerPrefs");
		
		if (Debug.isDebugBuild) Debug.Log("Cancel All Invokes");
		// Clears anything still scheduled, such as the exit animation when StartMenu is reached
		// early.
		CancelInvoke();
		
		if (Debug.isDebugBuild) Debug.Log("Starting Menu");

		if (asyncLoadStarted) {
			if (Debug.isDebugBuild) Debug.Log("asyncOp load started");
			asyncOp.allowSceneActivation = true;
		} else {
			if (Debug.isDebugBuild) Debug.Log("asyncOp load has NOT started yet");
			UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
		}
	}

	void PlayCameraTransition() {
		// If the prompt was never shown, it is turned on with the loading text for the transition.
		if (tapToSkipText != null && !tapToSkipText.activeSelf) {
			tapToSkipText.SetActive(true);
			tapToSkipText.GetComponent<Text>().text = GameStrings.Get("LOADING");
		}
		cameraTransition.gameObject.SetActive(true);
		cameraTransition.PlayTransition();
	}

	void DisallowSkip() {
		if (tapToSkipText != null) {
			tapToSkipText.SetActive(false);
		}
		canSkipIntro = false;
	}
}
