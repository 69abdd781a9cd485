/*
 * At Start, when no TutorialManager was assigned, takes the one from the object tagged
 * TutorialManager.
 */
using UnityEngine;

public class TutorialDeactivator : MonoBehaviour
{
    public TutorialManager tutorialManager;

    // MonoBehaviours
    private void Start()
    {
        if (tutorialManager == null)
        {
            tutorialManager = GameObject.FindGameObjectWithTag("TutorialManager").GetComponent<TutorialManager>();
        }
    }
}
