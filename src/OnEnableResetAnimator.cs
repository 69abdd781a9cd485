/*
 * Each time the object is enabled, finds an Animator if none is set, clears its parameters and
 * fires the reset trigger.
 */
using UnityEngine;

public class OnEnableResetAnimator : MonoBehaviour 
{
    public Animator     animator;

    private void OnEnable()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if(animator != null)
        {
            Utils.ResetAnimatorParameters(animator);
            animator.SetTrigger(HashIDs.reset);
        }
    }
}
