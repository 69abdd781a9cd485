/*
 * Turns TouchScript swipe and tap gestures, and the Escape key, into NotificationCenter messages.
 * Awake sizes the BoxCollider to the UI camera's view, finds the player's CharacterMotor, fills in
 * missing gesture references and registers for OnLevelEnd and OnReplay, which disable and
 * re-enable the component. OnEnable and OnDisable attach and detach the gesture handlers. The same
 * two hashtables are changed and posted again on every event.
 */
using UnityEngine;
using System;
using System.Collections;

public class GameInputHandler : MonoBehaviour {
    [Flags]
    public enum FlickDirection {
        Left = 1 << 0,
        Right = 1 << 1,
        Up = 1 << 2,
        /// <summary>
        /// Down is 1 &lt;&lt; 4, so bit 3 is unused, and the combined members still work as masks.
        /// </summary>
        Down = 1 << 4,
        Horizontal = Left | Right,
        Vertical = Up | Down,
        All = Left | Right | Up | Down,
    }

    private CharacterMotor playerMotor;
    //Touch Vars
    Hashtable posibleFlickDirection = new Hashtable();
    public TouchScript.Gestures.SwipeGesture swipeGesture;
    public TouchScript.Gestures.TapGesture tapGesture;
    /// <summary>
    /// Shared OnTap payload holding the last tap's screen x and y.
    /// </summary>
    Hashtable tapCoords = new Hashtable();

    void Awake () {
        BoxCollider b = GetComponent<BoxCollider>();
        GameObject cameraGO = GameObject.FindGameObjectWithTag("UICamera");
        Camera uiCam = null;
        if (cameraGO != null) {
            uiCam = cameraGO.GetComponent<Camera>();
        }
        if (b != null && uiCam != null) {
            // Keeps the collider's depth but stretches its width and height to the UI camera's
            // view in world units.
            b.size = new Vector3(ScreenSpace.GetWorldWidth(uiCam), ScreenSpace.GetWorldHeight(uiCam), b.size.z);
        }

        GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
        if (playerGO != null) {
            playerMotor = playerGO.GetComponent<CharacterMotor>();
        }

        if (swipeGesture == null) {
            swipeGesture = this.GetComponent<TouchScript.Gestures.SwipeGesture>();
        }
        if (tapGesture == null) {
            tapGesture = this.GetComponent<TouchScript.Gestures.TapGesture>();
        }
        posibleFlickDirection.Add("swipes", null);
        tapCoords.Add("x", (double)0);
        tapCoords.Add("y", (double)0);

        NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");

        NotificationCenter.DefaultCenter.PostNotification(this, "GameInputInited");
    }

    void OnEnable() {
        // Runs after Awake, so gesture fields left empty in the Inspector have already been taken
        // from this object.
        swipeGesture.Swiped += HandleFlicked;
        tapGesture.Tapped += HandleTapped;
    }
    void OnDisable() {
        if (swipeGesture != null) {
            swipeGesture.Swiped -= HandleFlicked;
        }
        if (tapGesture != null) {
            tapGesture.Tapped -= HandleTapped;
        }
    }

    void HandleTapped(object sender, EventArgs e)
    {
        var g = sender as TouchScript.Gestures.TapGesture;
        Vector2 touchCoord = g.ScreenPosition;
        tapCoords["x"] = touchCoord.x;
        tapCoords["y"] = touchCoord.y;

        NotificationCenter.DefaultCenter.PostNotification(this, "OnTap", tapCoords);
    }

    void HandleFlicked(object sender, EventArgs e)
    {
        var g = sender as TouchScript.Gestures.SwipeGesture;
        Vector2 f = g.ScreenSwipeVector;

        // A mostly horizontal swipe posts OnSwipeLeft or OnSwipeRight by the sign of x, and the
        // payload records the sign of y; for example, (-50, 10) posts OnSwipeLeft with Up.
        if (Mathf.Abs(f.x) > Mathf.Abs(f.y)) {
            if (f.y < 0) {
                this.posibleFlickDirection["swipes"] = FlickDirection.Down;
            } else {
                this.posibleFlickDirection["swipes"] = FlickDirection.Up;
            }
            if (f.x < 0) {
                NotificationCenter.DefaultCenter.PostNotification(this, "OnSwipeLeft", this.posibleFlickDirection);
            } else {
                NotificationCenter.DefaultCenter.PostNotification(this, "OnSwipeRight", this.posibleFlickDirection);
            }
        } else {
            // Equal magnitudes count as vertical; for example, (0, -40) posts OnSwipeDown with
            // Right, because x is not negative.
            if (f.x < 0) {
                this.posibleFlickDirection["swipes"] = FlickDirection.Left;
            } else {
                this.posibleFlickDirection["swipes"] = FlickDirection.Right;
            }
            if (f.y < 0) {
                NotificationCenter.DefaultCenter.PostNotification(this, "OnSwipeDown", this.posibleFlickDirection);
            } else {
                NotificationCenter.DefaultCenter.PostNotification(this, "OnSwipeUp", this.posibleFlickDirection);
            }
        }
    }
    
    void Update () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Escape toggles pausing: while paused it asks for the unpause countdown, and
            // otherwise it pauses only once the game has started and the player is alive.
            if (Singlet<GameState>.Instance.gamePaused) {
                NotificationCenter.DefaultCenter.PostNotification (this, "StartUnPauseCountdown");
            }
            else if(Singlet<GameState>.Instance.gameStarted && !playerMotor.state.dead) {
                NotificationCenter.DefaultCenter.PostNotification(this,"PauseGame");
            }
        }
    }

    void OnLevelEnd() {
        enabled = false;
    }

    void OnReplay() {
        enabled = true;
    }
}
