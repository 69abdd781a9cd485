/*
 * Shows and hides an overlay that survives scene loads and blocks input while it is up.
 * ShowLoadingScreen turns off touch handling, activates the screen object, can put a screen
 * capture behind it, enables placement and fires OnShow. HideLoadingScreen undoes those steps and
 * fires OnHide. Two flags record what a show did, so a hide undoes just that part. SetObjects
 * lazily finds the camera and input objects before each touch toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LoadingScreen : Singlet<LoadingScreen>
{
		public GameObject screen;

		ScreenPlacement screenPlacement;

		/// <summary>
		/// A repeated show is a no-op because shows do not nest, so one hide ends any number of
		/// show calls.
		/// </summary>
		bool m_showingLoadingScreen;
		/// <summary>
		/// Set only when a show asked for the background, which tells hide to release the capture.
		/// </summary>
		bool m_showingLoadingScreenBg;
	

		GameObject touchScript;
		GameObject eventSystem;

		/// <summary>
		/// Capture state read before this screen takes the capture over, so hide can restore a
		/// depth that was already set.
		/// </summary>
		bool screenShotWasActive;
		float screenShotZPlane;
		
		Camera uiCam;

		public System.Action OnShow;
		public System.Action OnHide;
	
		public bool showingLoadingScreen {
			get {
				return m_showingLoadingScreen;
			}
		}

		public bool showingLoadingScreenBg {
			get {
				return m_showingLoadingScreenBg;
			}
		}


		void Awake ()
		{
				DontDestroyOnLoad (gameObject);

				if (screen != null) {
						screenPlacement = screen.GetComponent<ScreenPlacement> ();
				}
		
				if (screenPlacement != null) {
						// Placement stays off while hidden; show enables it and hide disables it
						// again.
						screenPlacement.enabled = false;
				}
		}

		public void DisableTouch ()
		{
				// Lookups happen here and not in Awake because the tagged objects belong to the
				// loaded scene; cached objects that were destroyed compare equal to null and are
				// searched for again.
				SetObjects ();
		
				if (touchScript != null) {
						touchScript.SetActive (false);
				}
		
				if (eventSystem != null) {
						eventSystem.SetActive (false);
				}
		}

		public void EnableTouch ()
		{
				SetObjects ();
		
				if (eventSystem != null) {
						eventSystem.SetActive (true);
				}
		
				if (touchScript != null) {
						touchScript.SetActive (true);
				}
		}

		public void ShowLoadingScreen (bool showBackground = false)
		{
				if (m_showingLoadingScreen) {
						return;
				}
		
				m_showingLoadingScreen = true;
		
				DisableTouch ();
		
				if (screen != null) {
						screen.SetActive (true);
				}
		
				if (showBackground) {
						screenShotWasActive = ScreenCapture.Instance.isShowing;
				
						if (screenShotWasActive) {
								screenShotZPlane = ScreenCapture.Instance.GetZPlane ();
						}
				
						ScreenCapture.Instance.ShowCapture (gameObject);
						// The capture stays at depth 1.5 while the screen is up.
						ScreenCapture.Instance.SetZPlane (1.5f);
				
						m_showingLoadingScreenBg = true;
				}
		
				if (screenPlacement != null) {
						screenPlacement.enabled = true;
				}
		
				if (OnShow != null) {
						OnShow ();
				}
		}

		public void HideLoadingScreen ()
		{
				// A hide without a show skips all cleanup but still fires OnHide.
				if (m_showingLoadingScreen) {
			
						if (m_showingLoadingScreenBg) {
					
								if (screenShotWasActive) {
										ScreenCapture.Instance.SetZPlane (screenShotZPlane);
								}
					
								ScreenCapture.Instance.HideCapture (gameObject);
					
								m_showingLoadingScreenBg = false;
						}
			
						if (screen != null) {
								screen.SetActive (false);
						}

						EnableTouch ();
			
						m_showingLoadingScreen = false;
			
						if (screenPlacement != null) {
								screenPlacement.enabled = false;
						}
				}
		
				if (OnHide != null) {
						OnHide ();
				}
		}

		void SetObjects ()
		{
				// The "UICamera" tag is tried first, then Camera.main.
				if (uiCam == null) {
						GameObject uiCamObj = GameObject.FindGameObjectWithTag ("UICamera");
			
						if (uiCamObj != null) {
								uiCam = uiCamObj.GetComponent<Camera> ();
						}
				}
		
				if (uiCam == null) {
						uiCam = Camera.main;
				}
		
				if (screenPlacement == null) {
						screenPlacement = GetComponent<ScreenPlacement> ();
				}
		
				// A rendering camera that is already assigned is kept.
				if (screenPlacement != null && screenPlacement.renderingCamera == null) {
						screenPlacement.renderingCamera = uiCam;
				}
		
				if (touchScript == null) {
						touchScript = GameObject.FindGameObjectWithTag ("UserInputManager");
				}
		
				if (eventSystem == null) {
						eventSystem = UnityEngine.Object.FindObjectOfType<UnityEngine.EventSystems.EventSystem> ().gameObject;
				}
		}
}
