/*
 * Turns the first player contact into a pickup of the linked PickupItem and counts it in play
 * stats; other listed colliders reverse the bounce animation instead.
 */
using UnityEngine;

public class SurpriseTrigger : MonoBehaviour
{
	public PickupItem surpriseItem;
	private bool wasPickedUp = false;
	private Collider lastCollider;
	private Animation anim;

	void Awake()
	{
		if (surpriseItem == null)
			surpriseItem = GetComponentInParent<PickupItem>();

		anim = GetComponent<Animation>();
	}

	void OnEnable()
	{
		// Re-arms the pickup and restarts the animation each time the object is enabled again.
		wasPickedUp = false;
		anim.enabled = true;
	}

	void OnTriggerEnter(Collider other)
	{
		if(wasPickedUp == true) return;

		if(other.CompareTag("Player") == true)
		{		
			wasPickedUp = true;
			anim.enabled = false;
			Singlet<GameState>.Instance.playStats.surprises ++;
			surpriseItem.OnTriggerEnter(other);
		}
		else if(other.CompareTag("Untagged") || other.CompareTag("DeathCollider") || other.CompareTag("GroundCollider"))
        {
            if (lastCollider != other)
            {
                // Mirrors the clip's progress, so 0.3 becomes 0.7; lastCollider stops the same
                // collider from flipping it again on repeated entries.
                anim["surpriseBounce"].normalizedTime = 1f - anim["surpriseBounce"].normalizedTime;
                lastCollider = other;
            }
        }
	}
}
