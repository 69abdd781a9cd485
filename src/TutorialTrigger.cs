/*
 * Reserves a matching tutorial when the component is enabled, then plays it the first time the
 * player enters, at most once per enable.
 */
using UnityEngine;

public class TutorialTrigger : MonoBehaviour {
    public int tutorialID = -1;
    private bool startTutorial = false;
    private Tutorial tutorial;
    private bool triggered = false;
    private GameState gameState;

    void Awake()
    {
        gameState = Singlet<GameState>.Instance;
    }

    void OnEnable()
    {
        // Tutorials can only be triggered once per segment/module
        triggered = false;
        startTutorial = false;
        tutorial = null;

        // Check if player has turned off tutorials
        if (gameState.tutorial == null)
        {
            // OnTriggerEnter checks triggered, so setting it makes entries do nothing even though
            // the component is also disabled.
            triggered = true;
            enabled = false;
            return;
        }

        // Match triggers with the module name if a tutorialID was not assigned; otherwise match the IDs
        if (tutorialID > -1)
        {
            // Picks the first tutorial with this ID that is repetitive or unreserved and whose
            // triggerAfterModule is below modulesLoaded. For example, 3 loaded modules qualifies
            // for a triggerAfterModule of 2. Reserving it keeps other triggers from taking a
            // non-repetitive tutorial.
            foreach (Tutorial t in gameState.tutorial.tutorials)
            {
                if (t.tutorialID == tutorialID)
                {
                    if (t.repetitive || t.reserved == false)
                    {
                        if (Singlet<LevelBuilder>.Instance.modulesLoaded > t.triggerAfterModule)
                        {
                            startTutorial = true;
                            tutorial = t;
                            tutorial.reserved = true;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Without an ID, matching is by ordinal prefix of the root object's name. Tutorials
            // with a positive ID are skipped, but an ID of 0 or below still takes part.
            string moduleName = transform.root.name;
            foreach (Tutorial t in gameState.tutorial.tutorials)
            {
                if (t.tutorialID > 0)
                    continue;

                if (t.obstacleModule != null && moduleName.StartsWith(t.obstacleModuleName, System.StringComparison.Ordinal))
                {
                    if (t.repetitive || t.reserved == false)
                    {
                        if (Singlet<LevelBuilder>.Instance.modulesLoaded > t.triggerAfterModule)
                        {
                            startTutorial = true;
                            tutorial = t;
                            tutorial.reserved = true;
                            break;
                        }
                    }
                }
            }
        }

    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") == true && !triggered)
        {
            if (startTutorial)
            {
                // While on speed ground nothing changes, so a later entry in the same enable can
                // still play it.
                if (!gameState.playerMotor.collidingWithSpeedGround)
                {
                    if (gameState.tutorialActive)
                    {
                        gameState.tutorial.Play(tutorial);
                        triggered = true;
                    }
                    else
                    {
                        // If no tutorial is active, this trigger gives up until it is re-enabled,
                        // and the reservation made in OnEnable stays.
                        startTutorial = false;
                        triggered = false;
                    }
                }
            }
        }
    }
}
