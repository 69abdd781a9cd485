/*
 * Pinch-zooms the level map camera within min and max sizes, keeps the falling stars tied to the
 * camera's top edge, and on tap eases the camera back to the map's focal point and starting size.
 * Awake records that starting size and the stars' offset from it. OnEnable and OnDisable attach
 * and detach the gesture handlers, and disabling also stops any running focus. Transform start and
 * end are broadcast as notifications.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(ScreenTransformGesture))]
public class UIZoomWindow : MonoBehaviour 
{
	public	LevelMap 	levelMap;
	public	Camera 		levelMapCamera;
	public	Transform 	fallingStars;
	public 	float 		minOrthoSize;
	public 	float 		maxOrthoSize;

	private ScreenTransformGesture 	scaleGesture;
	private TapGesture 				tapGesture;
	private float 					originalOrthoSize;
	private float 					fallingStarsYOffset;
	private Vector3 				fallingStarsPos;
	private bool 					focusing 	= false;
	private float 					focusTime 	= 1;

	void Awake()
	{
		if ( levelMapCamera == null ) {
			levelMapCamera = Camera.main;
		}
		scaleGesture = GetComponent<ScreenTransformGesture>();
		tapGesture = GetComponent<TapGesture>();
		// FocusOnPingDo eases back to this size.
		originalOrthoSize = levelMapCamera.orthographicSize;
		fallingStarsPos = fallingStars.localPosition;
		// Used by AdjustFallingStars to keep the stars at the same height relative to the
		// orthographic size.
		fallingStarsYOffset = fallingStarsPos.y - levelMapCamera.orthographicSize;
	}

	void OnEnable()
	{
		if ( scaleGesture != null ) {
			scaleGesture.TransformStarted += OnTransformStarted;
			scaleGesture.TransformCompleted += OnTransformCompleted;
			scaleGesture.Transformed += OnScale;
		}
		if ( tapGesture != null ) {
			tapGesture.Tapped += HandleTapped;	
		}
	}

	void OnDisable()
	{
		if ( scaleGesture != null ) {
			scaleGesture.TransformStarted -= OnTransformStarted;
			scaleGesture.TransformCompleted -= OnTransformCompleted;
			scaleGesture.Transformed -= OnScale;
		}
		if ( tapGesture != null ) {
			tapGesture.Tapped -= HandleTapped;
		}
		StopAllCoroutines();
		focusing = false;
	}

	void HandleTapped( object sender, System.EventArgs e )
	{
		FocusOnPing( 1.0f );
	}

	void OnScale(object sender, System.EventArgs e)
	{
		// Spreading fingers gives DeltaScale above 1 and a factor below 1, which shrinks the size
		// and zooms in; e.g. 1.1 gives 0.9.
		Zoom( 2.0f - ((ScreenTransformGesture)sender).DeltaScale );
	}

	void OnTransformCompleted(object sender, System.EventArgs e)
	{
		NotificationCenter.DefaultCenter.PostNotification( this, "OnMapTransformEnded" );
	}

	void OnTransformStarted(object sender, System.EventArgs e)
	{
		NotificationCenter.DefaultCenter.PostNotification( this, "OnMapTransformStarted" );
	}

	public void FocusOnPing( float duration = 1.0f ) 
	{
		focusTime = duration;
		// While a focus is running, a new call only changes the duration, because the loop reads
		// focusTime every frame.
		if ( !focusing ) {
			StartCoroutine( FocusOnPingDo() );
		}
	}

	IEnumerator FocusOnPingDo() 
	{
		if ( levelMap == null ) {
			yield break;
		}
		focusing = true;
		// Progress starts at one frame's worth so the first frame already moves; it grows by
		// deltaTime/focusTime, so duration 1 takes about a second.
		float t = Time.deltaTime;
		float easedTime = 0;
		Transform levelMapCameraTrans = levelMapCamera.transform;
		Vector3 startPoint = levelMapCameraTrans.localPosition;
		float startOrthoSize = levelMapCamera.orthographicSize;
		while ( t < 1 ) 
		{
			easedTime = Utils.Ease(t, EaseType.Out);
			levelMapCameraTrans.localPosition = Vector3.Lerp( startPoint, levelMap.focalPoint, easedTime );
			levelMapCamera.orthographicSize = Mathf.Lerp( startOrthoSize, originalOrthoSize, easedTime );
			t += Time.deltaTime/focusTime;
			yield return null;
		}
		focusing = false;
		yield break;
	}

	public void Zoom (float factor) 
	{
		float ortho = levelMapCamera.orthographicSize;
		if( (factor < 1 && ortho > minOrthoSize) || (factor > 1 && ortho < maxOrthoSize) )
		{
			// Clamping keeps even a large factor inside the range.
			levelMapCamera.orthographicSize = Mathf.Clamp(ortho * factor, minOrthoSize, maxOrthoSize);
			AdjustFallingStars();
		} 
	}

	public void AdjustFallingStars() 
	{
		fallingStars.localPosition = new Vector3(fallingStarsPos.x, levelMapCamera.orthographicSize + fallingStarsYOffset, fallingStarsPos.z);
		// The x scale follows the same value as the height; the y and z scales are fixed.
		fallingStars.localScale = new Vector3(levelMapCamera.orthographicSize + fallingStarsYOffset, 5, 1);
	}
}
