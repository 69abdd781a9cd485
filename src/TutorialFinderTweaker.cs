/*
 * On start, copies its checkIntervals onto the player's TutorialFinder, if the player has one.
 */
using UnityEngine;

public class TutorialFinderTweaker : MonoBehaviour
{
    public float checkIntervals = 0.1f;

    void Start()
    {
        TutorialFinder finder = Singlet<GameState>.Instance.playerMotor.GetComponent<TutorialFinder>();
        if (finder != null)
        {
            finder.checkIntervals = checkIntervals;
        }
    }
}
