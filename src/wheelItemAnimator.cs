/*
 * Each time it is enabled, starts the idle animation at a random point with the chosen idle
 * variant, so items don't animate in step.
 */
using UnityEngine;

[RequireComponent( typeof(Animator) )]
public class wheelItemAnimator : MonoBehaviour 
{
    public 	Animator 	animator;
	public 	float 		idleToPlay;

	int 				idleChooser;
	int 				idleAnimNode;

	void Start () 
	{
		if ( animator == null ) {
			animator = GetComponent<Animator>();
		}
		idleChooser = Animator.StringToHash("idleChooser");
		idleAnimNode = Animator.StringToHash("wheelItemIdle");
	}

	void OnEnable()
	{
		// OnEnable can run before Start, so Start is called here to fill in the animator and
		// hashes.
		if ( animator == null || idleAnimNode == 0 ) {
			Start();
		}
		animator.SetFloat( idleChooser, idleToPlay );
		animator.Play( idleAnimNode, 0, Random.Range( 0.0f, 1.0f ) );
	}
}
