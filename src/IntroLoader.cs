/*
 * Boot step that waits for the update manager's pre-intro bundles or an internet failure, then
 * loads fonts and starts game services. When fonts finish loading it enables or destroys the
 * kochava and chartboost objects according to the GameParameters flags, warms up shaders and loads
 * the Intro scene. Without an update manager it goes straight to the font step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroLoader : MonoBehaviour {
	public UpdateManager updateManager;
	public GameObject kochava;
	public GameObject chartboost;

	void Awake() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 60;
		Application.backgroundLoadingPriority = ThreadPriority.Low;
	}

	void Start() {
		if (updateManager != null) {
			updateManager.OnPreIntroBundlesComplete += HandleOnPreIntroBundlesComplete;
			// An internet failure takes the same path, so the intro still loads offline.
			updateManager.OnInternetFail += HandleOnPreIntroBundlesComplete;
			updateManager.StartUpdate(false);
		} else {
			if (!GameParameters.hasInstance) {
				GameParameters.InitDefault();
			}
			HandleOnPreIntroBundlesComplete();
		}
	}

	void HandleOnPreIntroBundlesComplete ()
	{
		if (updateManager != null) {
			// Both handlers are detached on the first call, so this step runs once even if both
			// events fire.
			updateManager.OnPreIntroBundlesComplete -= HandleOnPreIntroBundlesComplete;
			updateManager.OnInternetFail -= HandleOnPreIntroBundlesComplete;
		}
		
		if (!GameParameters.hasInstance) {
			GameParameters.InitDefault();
		}

		// Subscribing before Refresh lets LoadIntro see a completion raised during Refresh.
		Singlet<GameFonts>.Instance.OnLoadingComplete += LoadIntro;		
		Singlet<GameFonts>.Instance.Refresh();
		
		Singlet<GameServices>.Instance.Initialize();
		
	}

	void LoadIntro() {
		Singlet<GameFonts>.Instance.OnLoadingComplete -= LoadIntro;
		if (kochava != null) {
			if (GameParameters.Instance.kochavaActive) {
				kochava.SetActive(true);
			} else {
				Destroy(kochava);
			}
		}

		if (chartboost != null) {
			if (GameParameters.Instance.charboostAdsActive) {
				chartboost.SetActive(true);
			} else {
				Destroy(chartboost);
			}
		}

		Shader.WarmupAllShaders();
		
		SceneManager.LoadScene("Intro");
	}
}
