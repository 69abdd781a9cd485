using TouchScript.Gestures;
using System;
using UnityEngine;

/// <summary>
/// This class handles the logic for swipeing windows (world swipe to move ) around the screen
/// </summary>
[RequireComponent( typeof( TransformGesture ) )]
public class UISwipeWindow : MonoBehaviour
{
    public UISwipe swipe;                       //the UISwipe component - this class is the swiper

    private TransformGesture panGesture;

    //this class's edge case... uses a transform gesture to move the swipe.
    private void Awake()
    {
        //get components
        if ( swipe == null )
        {
            swipe = GetComponent<UISwipe>();
        }

        panGesture = GetComponent<TransformGesture>();
    }

    #region Touch Event Handlers
    private void OnPan( object sender, EventArgs e )
    {
        // The raw per-frame pan delta feeds the swipe, which keeps the last speed for the glide
        // after release.
        swipe.Move( panGesture.DeltaPosition );
    }

    private void OnPanEnd( object sender, EventArgs e )
    {
        swipe.StopMoving();
		NotificationCenter.DefaultCenter.PostNotification( this, "OnMapTransformEnded" );
    }

	private void OnPanStarted( object sender, EventArgs e )
	{
		NotificationCenter.DefaultCenter.PostNotification( this, "OnMapTransformStarted" );
	}
    #endregion

    private void OnEnable()
    {
        // Handlers are added on enable and removed on disable, so a disabled window ignores
        // gestures.
        panGesture.TransformStarted += OnPanStarted;
        panGesture.Transformed += OnPan;
        panGesture.TransformCompleted += OnPanEnd;
    }

    private void OnDisable()
    {
        // The null check covers a disable that happens before Awake has found the gesture.
        if( panGesture != null )
        {
            panGesture.TransformStarted -= OnPanStarted;
            panGesture.Transformed -= OnPan;
            panGesture.TransformCompleted -= OnPanEnd;
        }
    }
}
