/*
 * Stops the attached particle system from emitting on the level-end notification, and restores the
 * rate captured at Start on replay. Without a ParticleSystem, it registers for neither
 * notification.
 */
using UnityEngine;

public class FallingStarsController : MonoBehaviour
{
	private ParticleSystem ps;
	private ParticleSystem.EmissionModule em;
	private float rate;

	private void Start()
	{
		ps = GetComponent<ParticleSystem>();
		if (ps != null)
		{
			em = ps.emission;
			rate = em.rateOverTime.constant;

			NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
			NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");
		}
	}

	private void OnLevelEnd()
	{
		em.rateOverTime = 0f;
	}

	private void OnReplay()
	{
		em.rateOverTime = rate;
	}
}
