/*
 * Turns menu touches into map scrolling, carousel panning and taps on items. Start registers
 * TouchKit recognizers. One pan covers the area between the points (0, 0.14) and (1, 1) from
 * ScreenSpace.GetPosition and moves the map camera. A second pan, added when a character manager
 * is set, covers (0, 0) to (1, 0.14) and drives the carousel. A full-screen button recognizer
 * handles taps. A tap fires only when press and release hit the same UI item and the finger stayed
 * within tolerance. OnDestroy removes the recognizers.
 */
using UnityEngine;

public class MenuTouchControls : MonoBehaviour {
	
	public LevelMap levelMap;
	
	UISwipe cameraSwipe;
	
	public Camera mapCam;
	public Camera uiCam;
	public Camera charCam;
	
	/// <summary>
	/// Pan deltas are divided by these to turn screen units into world units for each camera.
	/// </summary>
	float mapScreenToWorldRatio;
	float charScreenToWorldRatio;
	
	public MenuCharacterManager characterManager;
	
	/// <summary>
	/// Largest press-to-release drift still counted as a tap. It is compared squared, so 25 gives
	/// 625, and HD doubles it to 50, giving 2500.
	/// </summary>
	public int tapTolerance = 25;
	
	public Vector2 tapPosition;
	
	UIItem uiItem;
	
	// pan recognizer
	TKPanRecognizer panRecognizer;
	TKPanRecognizer charPanRecognizer;
	
	TKButtonRecognizer buttonRecognizer;
	
	void Start() {

		TouchKit.maxTouchesToProcess = 1;
		
		if (mapCam == null)
			mapCam = Camera.main;
		
		cameraSwipe = mapCam.GetComponent<UISwipe>();
		
		mapScreenToWorldRatio = ScreenSpace.GetScreenToWorldRatio(mapCam);
		charScreenToWorldRatio = ScreenSpace.GetScreenToWorldRatio(charCam);

		Vector2 bottomLeft;
		Vector2 topRight;

		// create a pan recognizer--either use the class method or the TouchKit one
		bottomLeft = ScreenSpace.GetPosition(new Vector2(0.0f, 0.14f));  // Height of lower UI gui

		topRight = ScreenSpace.GetPosition(new Vector2(1.0f, 1.0f));
		
		panRecognizer = new TKPanRecognizer();
		// The frame's width and height are the differences between the two corners.
		panRecognizer.boundaryFrame = new TKRect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			panRecognizer.minimumNumberOfTouches = 1;
		}
		
		// listen for the pan gesture firing
		panRecognizer.gestureRecognizedEvent += ( r ) => {
			OnPan( panRecognizer );
		};
		
		// listen for the pan gesture completing if it has at least 1 touch
		panRecognizer.gestureCompleteEvent += ( r ) => {
			OnPanEnd();
		};
		
		TouchKit.addGestureRecognizer( panRecognizer );
		
		if (characterManager != null) {

			// create a pan recognizer--either use the class method or the TouchKit one
			bottomLeft = ScreenSpace.GetPosition(new Vector2(0.0f, 0f));
			
			topRight = ScreenSpace.GetPosition(new Vector2(1.0f, 0.14f));
			
			charPanRecognizer = new TKPanRecognizer();
			charPanRecognizer.boundaryFrame = new TKRect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
			
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				charPanRecognizer.minimumNumberOfTouches = 1;
			}
			
			// listen for the pan gesture firing
			charPanRecognizer.gestureRecognizedEvent += ( r ) => {
				OnCharPan( charPanRecognizer );
			};
			
			// listen for the pan gesture completing if it has at least 1 touch
			charPanRecognizer.gestureCompleteEvent += ( r ) => {
				OnCharPanEnd();
			};
			
			TouchKit.addGestureRecognizer(charPanRecognizer);
		}
		
		// Covers the whole screen, so every tap reaches the press and release handlers, and the
		// raycasts decide what was hit.
		buttonRecognizer = new TKButtonRecognizer( new TKRect( 0, 0, ScreenSpace.width, ScreenSpace.height ) );
		buttonRecognizer.onSelectedEvent += ( r ) =>
		{
			OnButtonPress( buttonRecognizer );
		};
		buttonRecognizer.onDeselectedEvent += ( r ) =>
		{
			if (Debug.isDebugBuild) {
				Debug.Log( "button onDeselected fired: " + r );
			}
		};
		buttonRecognizer.onTouchUpInsideEvent += ( r ) =>
		{
			OnButtonRelease( buttonRecognizer );
		};
		TouchKit.addGestureRecognizer( buttonRecognizer );
		
		// modify tap tolerance at retina resolution for proper ratio
		if (ScreenSpace.isHD) {
			tapTolerance *= 2;
		}
	}
	
	void OnDestroy() {
		if (panRecognizer != null)
			TouchKit.removeGestureRecognizer( panRecognizer );
		if (charPanRecognizer != null)
			TouchKit.removeGestureRecognizer( charPanRecognizer );
		if (buttonRecognizer != null)
			TouchKit.removeGestureRecognizer( buttonRecognizer );
	}
	
	void OnPan( TKPanRecognizer panRecognizer )
	{
		// Both axes of the pan move the map.
		cameraSwipe.Move(new Vector3(panRecognizer.deltaTranslation.x, panRecognizer.deltaTranslation.y) / mapScreenToWorldRatio);
	}
	
	void OnPanEnd() {
		cameraSwipe.StopMoving();
	}
	
	void OnCharPan( TKPanRecognizer panRecognizer )
	{
		// Only the horizontal delta moves the carousel.
		characterManager.PanCharacters(panRecognizer.deltaTranslation.x / charScreenToWorldRatio);
	}
	
	void OnCharPanEnd() {
		characterManager.StopPanning();
	}
	
	public void OnButtonPress( TKButtonRecognizer buttonRecognizer ) {
		
		// Cameras are tried in order UI, map, character; the first ray that hits a UIItem wins,
		// otherwise uiItem ends as null.
		Camera[] cameraArr = new Camera[3] { uiCam, mapCam, charCam };
		
		Vector2 pos = buttonRecognizer.touchLocation();
		
		for (int i = 0; i < cameraArr.Length; i++) {
		
			Camera camera = cameraArr[i];
			
			Ray ray = camera.ScreenPointToRay(new Vector3(pos.x, pos.y));
			
			RaycastHit hit = new RaycastHit();
		
			if (Physics.Raycast(ray, out hit, 20.0f, 32)) {
				uiItem = hit.transform.GetComponent<UIItem>();
				
				if (uiItem != null) {
					tapPosition = pos;
					
					break;
				}
			} else {
				uiItem = null;
			}
		}
	}
	
	public void OnButtonRelease( TKButtonRecognizer buttonRecognizer ) {
		
		// A release with no pressed item does nothing.
		if (uiItem == null) {
			return;
		}
		
		Camera[] cameraArr = new Camera[3] { uiCam, mapCam, charCam };
		
		Vector2 pos = buttonRecognizer.touchLocation();
		
		// Example: with tolerance 25, a 20, 20 drift gives 800, which is over 625, so the tap is
		// cancelled.
		if (Vector2.SqrMagnitude(pos - tapPosition) > tapTolerance * tapTolerance) {
			uiItem = null;
			return;
		}
		
		for (int i = 0; i < cameraArr.Length; i++) {
			
			Camera camera = cameraArr[i];
			
			Ray ray = camera.ScreenPointToRay(new Vector3(pos.x, pos.y));
			
			RaycastHit hit = new RaycastHit();
		
			if (Physics.Raycast(ray, out hit, 20.0f, 32)) {
				UIItem newUiItem = hit.transform.GetComponent<UIItem>();
				
				// The item runs only if the release hits the same item that was pressed, so
				// sliding off it cancels the tap.
				if (newUiItem != null && newUiItem == uiItem) {
					newUiItem.Execute();
					
					break;
				}
			}
		}
	}
}
