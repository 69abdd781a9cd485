/*
 * Drives a walking enemy that stays idle until a player-distance trigger fires, then walks forward
 * at speed. A periodic raycaster detects the end of walkable ground, which starts a root-motion
 * 180-degree turn. Obstacle.OnInit resets it when it is placed in a level module, TurnCorner
 * blends its velocity toward a perpendicular one near a pivot, and GetBlownAway pushes it at a
 * fixed speed. Update handles turns and animation state, while FixedUpdate applies the horizontal
 * velocity to the rigidbody unless it is kinematic or broken. Breaking it by damage releases the
 * vacuum's score as pickups toward the player.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PlayerDistanceTrigger))]
public class CollectorAnimator : BreakableObstacle, IBumpable
{
	public float speed = 3f;

	public float turnSpeed = 1f;

	public float triggerDistance = 10f;

	public GameObject vacuum;

	public PlayerDistanceTrigger distanceTrigger;

	public Obstacle obstacle;

	public Animator animator;

	public string soundGroup;

	private RaycastPeriodically raycaster;

	private Vector3 facingDirection;

	private bool started;

	private Vector3 velocity;

	private PickupItemManager pickupItemManager;

	protected Transform playerTransform;

	private Vector3 turnPivot;

	private Vector3 newVelocity;

	private Vector3 oldVelocity;

	private float turnProgress;

	private float turnDistance;

	private bool turningCorner;

	private bool turning180;

	private float originalSpeed;

	private bool gettingBlownAway;

	protected Rigidbody rigidbody;

	protected override void Awake()
	{
		base.Awake();
		pickupItemManager = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();
		rigidbody = base.gameObject.GetComponent<Rigidbody>();
		transform = base.gameObject.transform;
		playerTransform = player.transform;
		raycaster = base.GetComponent<RaycastPeriodically>();
		// For example, turnSpeed 1 and speed 3 give 1.5 units on either side of the pivot, the
		// window within which the corner blend advances.
		turnDistance = (this.turnSpeed * this.speed / 2f);
		if ((distanceTrigger == null))
		{
			distanceTrigger = base.GetComponent<PlayerDistanceTrigger>();
		}
		if ((obstacle == null))
		{
			obstacle = base.GetComponent<Obstacle>();
		}
		if ((animator == null))
		{
			animator = base.GetComponent<Animator>();
		}
		// Registers the sound group under this transform in the obstacle's sound table.
		obstacle.obstacleSounds.Add(transform, new List<string>(1)
		{
			soundGroup
		});
		originalSpeed = this.speed;
		// These subscriptions are made only in Awake, so each component subscribes once however
		// often it is re-enabled.
		obstacle.OnInit += new System.Action(HandleOnInit);
		distanceTrigger.Triggered += new System.Action(HandleTriggered);
	}

	private void Update()
	{
		if (turningCorner)
		{
			// The blend advances only while the pivot lies within turnDistance along the dominant
			// axis of the current velocity. For example, when moving along x with turnDistance
			// 1.5, it advances while the x distance to the pivot is under 1.5. Progress runs from
			// 0 to 1 over one second of frames.
			if ((Mathf.Abs(velocity.x) > Mathf.Abs(velocity.z) && Mathf.Abs(turnPivot.x - transform.position.x) < turnDistance) || (Mathf.Abs(velocity.z) > Mathf.Abs(velocity.x) && Mathf.Abs(turnPivot.z - transform.position.z) < turnDistance))
			{
				velocity = Vector3.Lerp(oldVelocity, newVelocity, turnProgress);
				transform.LookAt(transform.position + velocity);
				turnProgress += Time.deltaTime;
				if (turnProgress > 1f)
				{
					turnProgress = 1f;
				}
			}
			// The clamp above is what makes this exact comparison reachable; the raycaster then
			// restarts and the corner turn ends.
			if (turnProgress == 1f)
			{
				if (raycaster != null)
				{
					raycaster.StartRaycasting();
				}
				turningCorner = false;
				turnProgress = 0f;
			}
		}
		if (started && !gettingBlownAway)
		{
			// The 180 ends when the animator begins its transition into the run state. The new
			// forward becomes the walking direction, and scripted velocity replaces root motion
			// again.
			if (turning180 && animator.IsInTransition(0) && animator.GetNextAnimatorStateInfo(0).fullPathHash == HashIDs.navRun)
			{
				turning180 = false;
				facingDirection = transform.forward;
				velocity = facingDirection * speed;
				rigidbody.isKinematic = false;
				animator.applyRootMotion = false;
				animator.updateMode = AnimatorUpdateMode.Normal;
				animator.SetBool(HashIDs.turnLeft, false);
				if (raycaster != null)
				{
					raycaster.StartRaycasting();
				}
			}
			else if (raycaster != null && raycaster.raycasting && (!raycaster.collided || (raycaster.collided && !raycaster.hitInfo.collider.CompareTag("GroundCollider") && !raycaster.hitInfo.collider.CompareTag("Vacuum"))))
			{
				// A 180 starts when raycasting finds nothing, or hits something other than ground
				// or a vacuum. Root motion with physics-rate animation carries the turn, and
				// raycasting stops until it ends.
				turning180 = true;
				animator.applyRootMotion = true;
				animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
				animator.SetBool(HashIDs.turnLeft, true);
				raycaster.Stop();
			}
		}
		// Falling below the level's death plane removes the collector through the obstacle
		// manager.
		if (transform.position.y < Singlet<LevelBuilder>.Instance.deathPlane)
		{
			obstacle.obstacleManager.Remove(transform);
		}
	}

	private void FixedUpdate()
	{
		if (rigidbody.isKinematic)
		{
			return;
		}
		// Only x and z are overwritten, so the body keeps its own y velocity and gravity still
		// acts. A broken collector keeps whatever velocity physics gives it, and an idle one is
		// held still horizontally.
		if ((this.started || this.gettingBlownAway))
		{
			if (!broken)
			{
				this.rigidbody.velocity = new Vector3(this.velocity.x, this.rigidbody.velocity.y, this.velocity.z);
			}
		}
		else
		{
			this.rigidbody.velocity = new Vector3(0f, this.rigidbody.velocity.y, 0f);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (vacuum != null)
		{
			vacuum.SetActive(true);
		}

		if (targetObject != null)
		{
			targetObject.SetActive(false);
		}

		// Undoes the speed changes made by GetBlownAway and by the StopGettingBlownAway tween.
		speed = originalSpeed;

		Utils.ResetAnimatorParameters(animator);
		animator.SetTrigger(HashIDs.reset);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (raycaster != null && raycaster.raycasting)
		{
			raycaster.Stop();
		}
		gettingBlownAway = false;
	}

	private void HandleTriggered()
	{
		StartMoving();
		ActivateTarget();
	}

	private void HandleOnInit()
	{
		// For a rotated collector, this checks the module before its parent. If that module is a
		// corner, the collector is removed. Otherwise, if the module before that one is a corner,
		// the rotation offset is undone once and zeroed. For example, parent index 3 checks module
		// 2, then module 1.
		if (obstacle.rotationOffset != 0)
		{
			int num = Singlet<LevelBuilder>.Instance.GetActiveModuleIndex(obstacle.parentModule) - 1;
			if (num >= 0)
			{
				if (Singlet<LevelBuilder>.Instance.GetActiveLevelModule(num).corner)
				{
					obstacle.obstacleManager.Remove(transform);
				}
				else
				{
					if ((num > 0 && Singlet<LevelBuilder>.Instance.GetActiveLevelModule(num - 1).corner))
					{
						transform.Rotate(new Vector3(0f, -obstacle.rotationOffset, 0f));

						obstacle.rotationOffset = 0;
					}
				}
			}
		}
		rigidbody.isKinematic = false;
		animator.applyRootMotion = false;

		facingDirection = transform.forward;
		started = false;
		gettingBlownAway = false;

		rigidbody.velocity = Vector3.zero;
	}

	public override void TakeDamage(WeaponTrigger wt = null)
	{
		base.TakeDamage(wt);

		// Tests broken rather than health, so a hit also plays the hit-back reaction when an
		// earlier bump has already broken the collector.
		if (broken)
		{
			if (Debug.isDebugBuild && (wt != null))
			{
				Debug.Log("GOT HIT BY WEAPON " + wt.weaponType.ToString());
			}

			if ((vacuum != null))
			{
				Transform playerPosition = player.transform;

				// Releases the vacuum's score as pickups one unit above the collector, aimed at
				// the player, then hides the vacuum.
				pickupItemManager.Release(transform.position + Vector3.up, vacuum.GetComponent<Vacuum>().GetScore(true), new Vector3(2f, 1f, 2f), playerPosition);

				vacuum.SetActive(false);
			}

			// While blowAway is set, the root-motion setting is left unchanged.
			if (!animator.GetBool("blowAway"))
			{
				animator.applyRootMotion = true;
			}
			animator.SetTrigger(HashIDs.hitBack);
			MasterAudio.PlaySound3DFollowTransformAndForget("enemy_ouch", transform);
			if (raycaster != null)
			{
				raycaster.Stop();
			}
		}
	}

	private void StartMoving()
	{
		if (raycaster != null)
		{
			raycaster.StartRaycasting();
		}
		facingDirection = transform.forward;
		velocity = facingDirection * speed;
		started = true;

		MasterAudio.PlaySound3DFollowTransformAndForget(soundGroup, transform, 0.1f);
	}

	private void ActivateTarget()
	{
		if (targetObject != null)
		{
			targetObject.SetActive(true);
		}
	}

	public void TurnCorner(int turnDirection, Vector3 turnPoint)
	{
		if (turningCorner)
		{
			return;
		}
		// The new velocity is perpendicular to the current facing, with the sign of turnDirection
		// choosing right or left. It is flipped when the collector faces against its module.
		newVelocity = (float)turnDirection * transform.right * speed;
		if (!IsFacingForward())
		{
			newVelocity *= -1f;
		}
		// Shifts the pivot sideways by the lane offset and back along forward by lane times
		// direction, both scaled by lane width, so each lane turns about its own point. For
		// example, lane 1, direction 1 and width 2 give two units right and two units back.
		turnPivot = turnPoint + (float)obstacle.lane * this.transform.right * player.laneWidth - (float)(turnDirection * (int)obstacle.lane) * this.transform.forward * player.laneWidth;
		oldVelocity = velocity;
		turnProgress = 0f;
		turningCorner = true;
		if ((raycaster != null))
		{
			raycaster.Stop();
		}
	}

	public void GetBlownAway()
	{
		// The blow-away speed is fixed at 6, and is negated when the collector faces the module's
		// forward.
		speed = 6f;

		if (IsFacingForward())
		{
			speed *= -1f;
		}

		if ((raycaster != null))
		{
			raycaster.Stop();
		}

		animator.SetBool("blowAway", true);

		if (!gettingBlownAway)
		{
			// Velocity is set only on the first call; repeated calls just stop the raycaster again
			// and keep the blowAway flag set.
			velocity = facingDirection * speed;
			gettingBlownAway = true;
			rigidbody.isKinematic = false;

			ActivateTarget();
		}
	}

	public void StopGettingBlownAway()
	{
		animator.SetBool("blowAway", false);
		// Ends the blow-away with a lethal hit (null trigger). Speed is then tweened to zero over
		// the length of the next animator state with a cubic ease-in.
		TakeDamage();

		LeanTween.value(gameObject, SetSpeed, speed, 0, animator.GetNextAnimatorStateInfo(0).length)
		.setEase(LeanTweenType.easeInCubic);

		gettingBlownAway = false;
		started = false;
	}

	public void SetSpeed(float s)
	{
		speed = s;
	}

	public void BumpFront()
	{
		// A bump breaks the obstacle straight away, without damage, score or stats, and hands
		// movement over to root motion.
		BreakObject();
		turning180 = false;
		animator.applyRootMotion = true;
		rigidbody.isKinematic = false;

		animator.SetTrigger(HashIDs.bumpFront);
	}

	public void BumpBack()
	{
		BreakObject();
		turning180 = false;
		animator.applyRootMotion = true;
		rigidbody.isKinematic = false;

		animator.SetTrigger(HashIDs.bumpBack);
	}

	public void BumpLeft()
	{
	}

	public void BumpRight()
	{
	}

	public bool IsFacingForward()
	{
		// A quaternion dot below 0.5 between this rotation and the module's rotation counts as
		// facing away. With no parent module, the collector counts as facing forward.
		if (obstacle.parentModule != null && Quaternion.Dot(transform.rotation, obstacle.parentModule.rotation) < 0.5f)
		{
			return false;
		}
		return true;
	}
}
