/*
 * Activates like any power-up, then grows a sphere around the activation point by growRate every
 * 0.1 s until it reaches radius, moving each pickup it touches to layer 0; with the defaults of 30
 * and 1 this takes about three seconds.
 */
using UnityEngine;
using System.Collections;

public class PowerUpFlythrough : PowerUp
{
	public float radius = 30f;
	public float growRate = 1f;
	
	private float currentRadius;

    public override void Activate(float duration = 0f, bool fromInventory = false)
    {
        base.Activate(duration, fromInventory);
		
		StartCoroutine( MovePickups() );

    }

	IEnumerator MovePickups()
	{
		currentRadius = 0f;
		Vector3 pos = transform.position;
		while (currentRadius < radius)
		{
			int overlapCount = Physics.OverlapSphereNonAlloc(pos,currentRadius,hitColliders,5120);
			
			for(int i = 0; i < overlapCount; i++)
			{
				PickupItem item = hitColliders[i].GetComponent<PickupItem>();
				if (item != null)
				{
					hitColliders[i].gameObject.layer = 0;
				}
			}
			
			currentRadius += growRate;
			yield return Yielders.Get(0.1f);
		}
	}

	protected override void OnDrawGizmos()
	{
		if (isActive) 
		{
			Gizmos.DrawWireSphere(transform.position, currentRadius);
		}
	}

}
