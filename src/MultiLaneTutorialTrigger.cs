/*
 * On the first entry after each enable, records the player's lane and, after triggerDelay, plays
 * the tutorial with tutorialId if the player is still in that lane and the tutorial is not
 * completed. Lane 1 asks for a left swipe and any other lane for a right swipe, and mirrored
 * controls swap the two.
 */
using UnityEngine;

public class MultiLaneTutorialTrigger : MonoBehaviour
{
    public float triggerDelay;
    public int tutorialId = 999;

    private bool triggered;
    private int lane;
    private GameState gameState;
    
    void OnEnable()
    {
        this.triggered = false;
        
        gameState = Singlet<GameState>.Instance;
    }
    
    void OnTriggerEnter()
    {
        if (!this.triggered)
        {
            lane = gameState.playerMotor.currentLane;
            Invoke("CheckForTutorial", this.triggerDelay);
        }
        // The flag is set outside the check, so later entries neither reschedule the check nor
        // change the recorded lane.
        this.triggered = true;
    }

    void CheckForTutorial()
    {
        // If the player has changed lanes during the delay, nothing is shown.
        if(gameState.tutorial != null && gameState.playerMotor.currentLane == lane)
        {
            Tutorial t = gameState.tutorial.GetTutorialByID(tutorialId);
            if(t != null && !t.completed)
            {
                if(lane == 1)
                {  
                    if(gameState.mirrorControls)
                    {
                        t.type = TutorialType.SwipeRight;
                    }
                    else
                    {
                        t.type = TutorialType.SwipeLeft;
                    }
                }
                else
                {  
                    if(gameState.mirrorControls)
                    {
                        t.type = TutorialType.SwipeLeft;
                    }
                    else
                    {
                        t.type = TutorialType.SwipeRight;
                    }
                }
                
                gameState.tutorial.Play(tutorialId);
            }
        }
    }
}
