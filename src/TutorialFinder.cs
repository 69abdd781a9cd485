/*
 * While the tutorial is active, checks the player's forward ray cast every checkIntervals seconds
 * and starts a tutorial for the obstacle it hits. A hit within searchDistance is matched against
 * each tutorial's module name by the name prefix of the hit's root object. Completed, reserved,
 * too-distant and lane-redundant tutorials are skipped. After a tutorial starts, searching pauses
 * until the tutorial's OnEnd calls StartSearching. A replay notification restarts the polling
 * loop.
 */
using UnityEngine;
using System.Collections;

public class TutorialFinder : MonoBehaviour
{
    public float searchDistance = 10f;
    public float checkIntervals = 0.1f;
	public CharacterMotor characterMotor;
	public RaycastEveryFrame rayCast;

	private RaycastHit hit;
	private GameState gameState;
	private Transform lastObstacle;
	private bool isSearching;

	void Awake()
    {
        gameState = Singlet<GameState>.Instance;

		if (characterMotor == null)
        {
			characterMotor = GetComponent<CharacterMotor>();
		}

		if (rayCast == null)
        {
			rayCast = GetComponent<RaycastEveryFrame>();
		}

        NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");
	}

    void OnEnable()
    {
        if (gameState.tutorial != null)
        {
            // Resumes searching each time a tutorial ends.
            gameState.tutorial.OnEnd += StartSearching;
        }

        StartSearching();
        // OnEnable is also called again from OnReplay, which stops the previous loop first.
        StartCoroutine(FindTutorial());
    }

    void StartSearching()
    {
        lastObstacle = null;
        isSearching = true;
    }

    void OnDisable()
    {
        if (gameState != null && gameState.tutorial != null)
        {
            gameState.tutorial.OnEnd -= StartSearching;
        }

        isSearching = false;
    }

    IEnumerator FindTutorial()
    {
        // The loop runs only while tutorialActive holds, and the OnEnd handler is detached once it
        // stops.
        while (gameState.tutorialActive)
        {
            if (isSearching &&
                !characterMotor.state.dead &&
                characterMotor.state.running &&
                rayCast.collided &&
                rayCast.hitInfo.distance <= searchDistance)
            {
                hit = rayCast.hitInfo;
                // Matching uses the root object's name, so a hit on any child collider of a module
                // counts.
                Transform newObstacle = hit.transform.root;
                string hitName = newObstacle.name;

                foreach (var t in gameState.tutorial.tutorials)
                {
                    if (t.obstacleModule != null &&
                        newObstacle != lastObstacle &&
                        hitName.StartsWith(t.obstacleModuleName, System.StringComparison.Ordinal))
                    {
                        // Skips when completed or reserved, or when triggerDistance is set and the
                        // hit is farther away (e.g. triggerDistance 5, hit at 8). Also skips a
                        // right swipe already in lane 1 or leaving lane 1, and a left swipe
                        // likewise for lane -1.
                        if (t.completed ||
                            t.reserved ||
                            t.triggerDistance > 0f && t.triggerDistance < hit.distance ||
                            t.type == TutorialType.SwipeRight && (characterMotor.currentLane == 1 || (characterMotor.state.laneChangeActive && characterMotor.previousLane == 1)) ||
                            t.type == TutorialType.SwipeLeft && (characterMotor.currentLane == -1 || (characterMotor.state.laneChangeActive && characterMotor.previousLane == -1)))
                        {
                            continue;
                        }

                        // During a lane change, break abandons the remaining tutorials for this
                        // poll; the next poll tries again.
                        if (t.type == TutorialType.SwipeLeft || t.type == TutorialType.SwipeRight)
                        {
                            if (characterMotor.state.laneChangeActive)
                            {
                                break;
                            }
                        }

                        // A jump tutorial likewise waits until the character is grounded.
                        if (t.type == TutorialType.SwipeUp && !characterMotor.controller.isGrounded)
                        {
                            break;
                        }

                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("STARTING TUTORIAL FROM CHARACTER: " + t.obstacleModule.name);
                        }

                        // Recording the obstacle makes later tutorials in this pass fail the
                        // lastObstacle test, so one hit starts at most one tutorial.
                        lastObstacle = newObstacle;
                        gameState.tutorial.Play(t);
                        isSearching = false;
                    }
                }
            }

            yield return Yielders.Get(checkIntervals);
        }

        if (gameState.tutorial != null)
        {
            gameState.tutorial.OnEnd -= StartSearching;
        }
    }

    void OnReplay()
    {
        // Stops the running loop so OnEnable does not leave two loops polling.
        StopAllCoroutines();
        OnEnable();
    }
}
