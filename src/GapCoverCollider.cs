/*
 * Shows a gap-covering collider, with an optional renderer and particle object, while the player's
 * speed power is active and hides it otherwise. On enable it subscribes to the speed notifications
 * and matches the current power state at once. Hiding is postponed while the player motor reports
 * contact with speed ground, and Update completes it once that contact ends.
 */
using UnityEngine;

public class GapCoverCollider : MonoBehaviour
{
    public GameObject particleObject;

    private bool deactivateWhenReady;
	CharacterMotor playerMotor;
	protected Collider collider;
	protected Renderer renderer;
	
	// Use this for initialization
	void Awake ()
	{
		collider = gameObject.GetComponent<Collider>();
		renderer = gameObject.GetComponent<Renderer>();
	}

	void OnEnable()
	{
		NotificationCenter.DefaultCenter.AddObserver(this, "SpeedActive");
		NotificationCenter.DefaultCenter.AddObserver(this, "SpeedInactive");
		playerMotor = GameState.Instance.playerMotor;
		if(playerMotor.powerUpper.IsPowerActive(ItemType.Speed))
		{
			ActivateGapCover();
		}
		else
		{
			// Forced, so the cover starts hidden even if the player is standing on speed ground
			// when this enables.
			DeactivateGapCover(true);
		}
	}
	
	void OnDisable()
	{
		if(NotificationCenter.IsReady())
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this, "SpeedActive");
			NotificationCenter.DefaultCenter.RemoveObserver(this, "SpeedInactive");
		}
	}

    void Update()
    {
        // Retries a postponed deactivation every frame until the player leaves speed ground.
        if (deactivateWhenReady && !playerMotor.collidingWithSpeedGround)
        {
            DeactivateGapCover();
        }
    }

	private void ActivateGapCover()
	{
		collider.enabled = true;
        // Cancels any postponed hide, so Update won't remove a cover that speed has just
        // re-enabled.
        deactivateWhenReady = false;
		if (renderer != null) 
		{
			renderer.enabled = true;
		}

		if (particleObject != null) 
		{
			particleObject.SetActive(true);
		}
	}
	
	private void DeactivateGapCover(bool force = false)
	{
        // The collider stays on under a player still touching it, and the flag hands the hide to
        // Update.
        if (!force && playerMotor.collidingWithSpeedGround)
        {
            deactivateWhenReady = true;
            return;
        }

        collider.enabled = false;
        deactivateWhenReady = false;
		if (renderer != null) 
		{
			renderer.enabled = false;
		}

		if (particleObject != null) 
		{
			particleObject.SetActive(false);
		}
	}
	
	private void SpeedActive()
	{
		ActivateGapCover();
	}
	
	private void SpeedInactive()
	{
		DeactivateGapCover();
	}
}
