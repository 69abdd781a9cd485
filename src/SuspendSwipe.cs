/*
 * Links swipe input to tutorial events. Starting the tutorial lifts any swipe suspension. After
 * success, swipes are suspended from the player's next jump until the next landing. Each handler
 * unsubscribes itself, so each subscription fires once.
 */
using UnityEngine;

public class SuspendSwipe : MonoBehaviour
{
    public TutorialManager tutorialManager;
    private CharacterMotor playerMotor;

    void Start()
    {
        if (this.tutorialManager == null)
        {
            GameObject manager = GameObject.FindGameObjectWithTag("TutorialManager");
            if (manager != null)
            {
                this.tutorialManager = manager.GetComponent<TutorialManager>();
            }
        }
        this.OnReplay();
    }

    private void OnStartHandler()
    {
        this.tutorialManager.OnStart -= this.OnStartHandler;
        this.playerMotor.swipeSuspended = false;
    }

    /// <summary>
    /// After success, only the first following jump arms the suspension.
    /// </summary>
    private void OnSucceedHandler()
    {
        this.tutorialManager.OnSucceed -= this.OnSucceedHandler;
        this.playerMotor.OnJump += this.OnPlayerJumpHandler;
    }

    private void OnPlayerJumpHandler()
    {
        this.playerMotor.OnJump -= this.OnPlayerJumpHandler;
        this.playerMotor.swipeSuspended = true;
        this.playerMotor.OnLand += this.OnPlayerLandHandler;
    }

    private void OnPlayerLandHandler()
    {
        this.playerMotor.OnLand -= this.OnPlayerLandHandler;
        this.playerMotor.swipeSuspended = false;
    }

    void OnReplay()
    {
        // The player motor is stored even when no tutorial manager exists, but then no handlers
        // are added.
        this.playerMotor = Singlet<GameState>.Instance.playerMotor;
        if (this.tutorialManager != null)
        {
            this.tutorialManager.OnStart += this.OnStartHandler;
            this.tutorialManager.OnSucceed += this.OnSucceedHandler;
        }
    }
}
