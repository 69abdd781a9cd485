/*
 * After the base damage handling runs, Break is called whenever health has ended at zero or below.
 */
using UnityEngine;

public class BreakableStaticObstacle : BreakableObstacle
{
	public void Break()
	{
	}

	public override void TakeDamage(WeaponTrigger wt = null)
	{
		base.TakeDamage(wt);
		if (health <= 0)
		{
			Break();
		}
	}
}
