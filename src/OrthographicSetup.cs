/*
 * Forces the attached camera to orthographic with half the screen height as its size, so one world
 * unit spans one pixel.
 */
using UnityEngine;

public class OrthographicSetup : MonoBehaviour 
{   
	void Awake()
	{
		Camera cameraObject = GetComponent<Camera>();
		
		if (cameraObject != null)
		{
			if (Debug.isDebugBuild) 
			{
				Debug.LogWarning( "Camera set to orthographic and it's size adjusted to closer match pixel usage (FYI this is NOT neccesary for using ScreenPlacement, you can even use a perspective camera)." );
			}

			cameraObject.orthographic = true;
			// Integer division: a 1080-pixel screen gives 540.
			cameraObject.orthographicSize = Screen.height/2;
		}
	}
}
