/*
 * Receives "OnTap" notifications once Start registers it, casts a ray from the UI camera through
 * the tapped screen point, and runs the UIItem on whatever it hits.
 */
using UnityEngine;

public class UITouchControls : MonoBehaviour 
{
	public Camera uiCam;
	
	public UITouchControls () {}

	void Start ( )
	{
		if ( uiCam == null ) {
			uiCam = GetComponent<Camera> ();
		}
		NotificationCenter.DefaultCenter.AddObserver( this, "OnTap" );
	}
	
	private void OnTap( Notification notification )
	{
		Ray ray = uiCam.ScreenPointToRay( new Vector3((float)notification.data["x"], (float)notification.data["y"]) );
		RaycastHit hit = new RaycastHit();
		
		// Only colliders within 5 units that match layer mask 0x20 count.
		if ( Physics.Raycast (ray, out hit, 5.0f, 0x20) ) 
		{
			UIItem uiItem = hit.transform.GetComponent<UIItem>();
			if ( uiItem != null ) 
			{
				uiItem.Execute();
			}
		}
	}
}
