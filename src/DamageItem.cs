/*
 * Hurts the player on touch: a living player reacts and a sting is counted in play stats, and the
 * linked obstacle breaks whether or not the player was dead. On enable it re-enables its collider,
 * resets an optional star meter and starts its idle animation at a random point, so copies are not
 * in step.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class DamageItem : WorldItem
{
	public UIStarMeter starMeter;

	public Animation anim;

	public BreakableObstacle breakableObstacle;

	private Renderer itemRenderer;

	private Collider theCollider;

	protected override void Awake()
	{
		base.Awake();
		// Set after the base Awake, so this item type wins over whatever the base assigned.
		itemType = ItemType.Obstacle;

		if ((anim == null))
		{
			anim = base.GetComponent<Animation>();
		}

		if ((breakableObstacle == null))
		{
			breakableObstacle = base.GetComponent<BreakableObstacle>();
		}

		theCollider = base.GetComponent<Collider>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			if (!Singlet<GameState>.Instance.playerMotor.state.dead)
			{
				Singlet<GameState>.Instance.playerMotor.HitReact();
				Singlet<GameState>.Instance.playStats.stung++;
			}

			breakableObstacle.BreakObject();
		}
	}

	private void OnEnable()
	{
		theCollider.enabled = true;

		if (starMeter != null)
		{
			starMeter.ResetMeter();
		}

		anim["damageStarIdle"].normalizedTime = (UnityEngine.Random.Range(0f, 1f));
	}
}
