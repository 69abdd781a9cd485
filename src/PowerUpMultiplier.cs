/*
 * Doubles pickups near the player while active. Activate sets the star multiplier and a scan
 * radius, Update scans every checkInterval seconds, and Deactivate resets the multiplier.
 */
using UnityEngine;

public class PowerUpMultiplier : PowerUp
{
    public int multiplier = 2;
    public float multiplyRadius = 1f;
    
    public float checkInterval = 0.1f;
    float timeSinceLastCheck;

	private float realRadius;

    protected override void Update()
    {
        base.Update();

		// Scans only once timeSinceLastCheck reaches checkInterval; Activate presets it to the
		// interval, so the first scan happens on the next frame.
		if (isActive && timeSinceLastCheck >= checkInterval)
		{
			MultiplyPickup();
			
			timeSinceLastCheck = 0f;
		}
		else
		{
			timeSinceLastCheck += Time.deltaTime;
		}
    }

    public override void Activate(float duration = 0f, bool fromInventory = false)
    {
		// hack
		type = ItemType.Multiplier;
		
        base.Activate(duration, fromInventory);

        Singlet<GameState>.Instance.playStats.multipliers++;

        Singlet<GameState>.Instance.SetStarMultiplier(multiplier);

		// The radius scales with character speed at activation, for example multiplyRadius 1 at
		// speed 12 gives 12, and it is not updated afterwards.
		realRadius = multiplyRadius * powerUpper.character.speed;
        timeSinceLastCheck = checkInterval;
		
		NotificationCenter.DefaultCenter.PostNotification(this, "MultiplierActive");
    }

    public override void Deactivate(float delay = 0f)
    {
        if (!isActive) return;

        base.Deactivate(delay);
        
        Singlet<GameState>.Instance.ResetStarMultiplier();
    }

    protected virtual void MultiplyPickup()
    {
		// Only colliders on layer 10 are checked.
		int itemLayer = 1 << 10;
			
		int itemCount = Physics.OverlapSphereNonAlloc(transform.position,realRadius,hitColliders,itemLayer);
		for (int i = 0; i < itemCount; i++)
		{
			PickupItem item = hitColliders[i].GetComponent<PickupItem>();
			if (item != null && !item.wasPickedUp)
			{
				item.DoubleUp();
				
				// so that they are not doubled up again
				hitColliders[i].gameObject.layer = 12;
			}
		}
    }
	
	protected override void OnDrawGizmos()
	{
		if (isActive)
		{
			Gizmos.DrawWireSphere(transform.position, realRadius);
		}
	}
    
}
