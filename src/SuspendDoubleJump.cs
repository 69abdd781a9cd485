/*
 * While double jump is enabled at Start, waits for the tutorial to report success. It then turns
 * double jump off until the player next lands and turns it back on. Each handler removes itself,
 * so each subscription fires once.
 */
using UnityEngine;

public class SuspendDoubleJump : MonoBehaviour
{
    public TutorialManager tutorialManager;
    private CharacterMotor playerMotor;

    void Start()
    {
        if (Singlet<GameState>.Instance.playerMotor.state.doubleJumpEnabled)
        {
            if (this.tutorialManager == null)
            {
                GameObject manager = GameObject.FindGameObjectWithTag("TutorialManager");
                if (manager != null)
                {
                    this.tutorialManager = manager.GetComponent<TutorialManager>();
                }
            }
            // The tutorial lookup runs only when double jump is already enabled.
            this.OnReplay();
        }
    }

    private void OnSucceedHandler()
    {
        this.tutorialManager.OnSucceed -= this.OnSucceedHandler;
        this.playerMotor.state.doubleJumpEnabled = false;
        this.playerMotor.OnLand += this.OnPlayerLandHandler;
    }

    private void OnPlayerLandHandler()
    {
        this.playerMotor.OnLand -= this.OnPlayerLandHandler;
        this.playerMotor.state.doubleJumpEnabled = true;
    }

    void OnReplay()
    {
        if (Singlet<GameState>.Instance.playerMotor.state.doubleJumpEnabled)
        {
            this.playerMotor = Singlet<GameState>.Instance.playerMotor;
            // With no tutorial manager found, nothing is subscribed and double jump is left
            // unchanged.
            if (this.tutorialManager != null)
            {
                this.tutorialManager.OnSucceed += this.OnSucceedHandler;
            }
        }
    }
}
