/*
 * Scales a camera's orthographic size by a factor and returns the factor applied, or 1 when
 * refused.
 */
using UnityEngine;

public class UIZoom : MonoBehaviour 
{
	public Camera cam;
	public float minOrthoSize = 1;
	public float maxOrthoSize = 10;
	
	void Start () 
	{
		if ( cam == null ) {
			cam = Camera.main;
		}
	}
	
	public float Zoom( float factor ) 
	{
		 
		if(Debug.isDebugBuild)
			Debug.Log("Scale factor: "+factor);
		
		float ortho = cam.orthographicSize;
		// Only the size before scaling is tested, so one step can pass a limit, e.g. 9 × 1.5 =
		// 13.5.
		if( (factor < 1 && ortho > minOrthoSize) || (factor > 1 && ortho < maxOrthoSize) )
		{
			cam.orthographicSize *= factor;
		} 
		else
		{
			factor = 1;
		}
		
		return factor;
	}
}
