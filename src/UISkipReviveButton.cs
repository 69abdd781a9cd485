using UnityEngine;

/// <summary>
/// Handles click of Skip Buttons on the Revive Countdown bar
/// </summary>
[RequireComponent( typeof( BoxCollider ) )]
public class UISkipReviveButton : UITapButton
{
    public Camera uiCam;                        // for window clicks only. No clicking in the game

    // reference to linked progress bar
    public UIMyProgressBar progressBar;

    private BoxCollider boxCollider;

    protected override void Awake()
    {
        base.Awake();

        // Get UI camera.
        if( uiCam == null )
        {
            uiCam = GameObject.FindGameObjectWithTag( "UICamera" ).GetComponent<Camera>();
        }

        //find the progress bar in the heirarchy
        if( progressBar == null )
        {
            progressBar = GetComponent<UIMyProgressBar>();
        }

        boxCollider = GetComponent<Collider>() as BoxCollider;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The collider covers the whole screen in world units, so a tap anywhere skips time. It is
        // resized on every enable to follow the screen size.
        boxCollider.size = new Vector3( ScreenSpace.GetWorldWidth( uiCam ), ScreenSpace.GetWorldHeight( uiCam ), .1f );
    }

    protected override void OnTap()
    {
        if( progressBar != null )
        {
            // Each tap takes away a fifth of the full bar.
            progressBar.IncreaseProgress( -0.2f );
        }
    }
}
