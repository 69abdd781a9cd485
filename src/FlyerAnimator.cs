/*
 * Drives an obstacle that launches at the player. On init it is placed ahead of its module and
 * turned to face back along it. The distance trigger calls Fly, which starts the animation and
 * sounds and enables the collider a moment later. Update hands the body to physics once the
 * animator moves into the slide state. A foot hit from above can start a ride sync move instead of
 * a plain hit. The flyer asks the obstacle manager to remove it when it falls below the death
 * plane, when the module before its parent is a corner, or when it is still sliding unbroken at
 * respawn or minigame end.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(PlayerDistanceTrigger))]
public class FlyerAnimator : BreakableObstacle 
{
    public float triggerTimeMin;
    public float triggerTimeMax;
    public float animDistance;

    public Transform targetMark;
    public PlayerDistanceTrigger distanceTrigger;
    public bool sliding = false;
    public string screamSoundName;
    public string rocketSoundName;
    public Transform rocketSoundTransform;

    public Animator animator;
    new protected Rigidbody rigidbody;
    new protected Collider collider;
    public SyncMove syncMove;
    public Obstacle obstacle;

    private Vector3 obstacleDirection;
    private bool syncTriggered;

    protected override void Awake()
    {
        base.Awake();
        var go = gameObject;
        rigidbody = go.GetComponent<Rigidbody>();
        collider = go.GetComponent<Collider>();
        if (targetMark != null)
        {
            // The serialized reference is replaced by this flyer's own instance, which stays
            // hidden until HandleOnInit places it.
            targetMark = Instantiate(targetMark) as Transform;
            targetMark.gameObject.SetActive(false);
        }
        if (distanceTrigger == null)
        {
            distanceTrigger = GetComponent<PlayerDistanceTrigger>();
        }
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        if (syncMove == null)
        {
            syncMove = GetComponent<SyncMove>();
        }

		if (syncMove != null)
        {			
			// These sync move callbacks only play sounds at this transform.
			syncMove.OnStart = ()=> {
				MasterAudio.PlaySound3DAtTransformAndForget("enemy_getSquized", transform, 1f, Random.Range(0.9f, 1.3f));
			};
			syncMove.OnEnd = ()=>
			{
				MasterAudio.PlaySound3DAtTransformAndForget("enemy_ouch", transform, 1f);
			};
		}
        if (obstacle == null)
        {
            obstacle = GetComponent<Obstacle>();
        }
        if (rocketSoundTransform == null)
        {
            rocketSoundTransform = transform;
        }
        // The rocket sound name is registered against rocketSoundTransform, which falls back to
        // this transform, in the obstacle's sound collection.
        obstacle.obstacleSounds.Add(rocketSoundTransform, new System.Collections.Generic.List<string> 
                                    { rocketSoundName });

        distanceTrigger.Triggered += Fly;
        obstacle.OnInit += HandleOnInit;

        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnMinigameEnd");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Utils.ResetAnimatorParameters(animator);
        animator.SetTrigger(HashIDs.reset);
		syncTriggered = false;

        // Each enable picks a new lead time, so different flyers launch at different moments
        // before the player reaches them.
        distanceTrigger.triggerSecondsEarlier = Random.Range(triggerTimeMin, triggerTimeMax);
        sliding = false;
        animator.updateMode = AnimatorUpdateMode.Normal;
        // The body starts kinematic with no collider; physics takes over only when the slide
        // begins in Update, and the collider only after Fly's delay.
        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;
        collider.enabled = false;
        obstacleDirection = transform.forward;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        sliding = false;
        if (targetMark != null)
        {
            targetMark.gameObject.SetActive(false);
        }
        CancelInvoke();
    }

    void Update()
    {
        // The slide is detected as the animator starts moving into navFlyerSlide, and sliding
        // latches so this switch happens once per enable.
        if (!sliding && animator.IsInTransition(0))
        {
            if (animator.GetNextAnimatorStateInfo(0).IsName("navFlyerSlide"))
            {
                rigidbody.isKinematic = false;
                rigidbody.useGravity = true;
                sliding = true;
            }
        }
        else if(!rigidbody.isKinematic)
        {
            // Once physics is on, velocity is set every frame against obstacleDirection at 1.25
            // times player speed, so a speed of 10 gives 12.5 units per second.
            rigidbody.velocity = obstacleDirection * -player.speed * 1.25f;
        }

        if (transform.position.y < Singlet<LevelBuilder>.Instance.deathPlane)
        {
            obstacle.obstacleManager.Remove(transform);
        }
    }

    void HandleOnInit()
    {
        if (obstacle.parentModule != null)
        {
            // The module just before the parent in the active list is checked; if it is a corner
            // the flyer is removed instead of placed.
            int parentModuleIndex = Singlet<LevelBuilder>.Instance.GetActiveModuleIndex(obstacle.parentModule) - 1;
            LevelModule parentModule = Singlet<LevelBuilder>.Instance.GetActiveLevelModule(parentModuleIndex);
            if (parentModule.corner)
            {
                obstacle.obstacleManager.Remove(transform);
                return;
            }
            if (targetMark != null)
            {
                targetMark.position = transform.position + new Vector3(0f, 0.01f, 0f);
                targetMark.gameObject.SetActive(true);
            }
            obstacleDirection = transform.forward;
            // If the flyer faces along the module it is turned 180 degrees; otherwise the
            // direction is flipped. Either way obstacleDirection ends up along the module and the
            // flyer faces back against it.
            float dot = Vector3.Dot(obstacleDirection, obstacle.parentModule.forward);
            if (dot > 0)
            {
                transform.Rotate(new Vector3(0f, 180f, 0f));
            }
            else
            {
                obstacleDirection *= -1f;
            }
            transform.position += obstacleDirection * animDistance;
        }
    }

    void Fly()
    {
        animator.SetTrigger(HashIDs.fly);
        if (!string.IsNullOrEmpty(screamSoundName))
        {
            MasterAudio.PlaySound3DFollowTransformAndForget(screamSoundName, transform, 1f, Random.Range(0.7f, 1.2f));
        }
        if (!string.IsNullOrEmpty(rocketSoundName))
        {
            MasterAudio.PlaySound3DFollowTransformAndForget(rocketSoundName, rocketSoundTransform);
        }
        // The collider comes on 0.2 seconds after launch, and the animator then switches to
        // updating in the physics step.
        Invoke("EnableCollider", 0.2f);
    }

    void EnableCollider()
    {
        collider.enabled = true;
        animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
    }

	public override void TakeDamage(WeaponTrigger wt = null)
	{
        base.TakeDamage(wt);
		// This is the offset from the weapon's collider to the flyer, or zero when no weapon
		// trigger is given.
		Vector3 dirCollider = wt != null ? transform.position - wt.theCollider.transform.position : Vector3.zero; 

		// A ride starts at most once per enable, and only for a foot hit whose offset is mostly
		// vertical: (0.2, 1, 0.3) qualifies, while (1, 0.5, 0) does not.
		if(!syncTriggered && player.state.syncMoveEnabled && !player.state.syncMoveActive && wt!= null && wt.weaponType == WeaponType.Feet && 
            Mathf.Abs(dirCollider.y) > Mathf.Abs(dirCollider.x) && Mathf.Abs(dirCollider.y) > Mathf.Abs(dirCollider.z))
        {
			player.StartSyncMove(HashIDs.enterFlierRide,syncMove);
			syncTriggered = true;
		}
        else if (broken)
        {
            // Making the body kinematic again ends the velocity override in Update.
            rigidbody.isKinematic = true;
            animator.SetTrigger(HashIDs.hitFront);
            MasterAudio.PlaySound3DFollowTransformAndForget("enemy_ouch", transform, 1f);
        }
    }

    public void StartSyncMove()
    {
		if(player.state.syncMoveEnabled && !player.state.syncMoveActive)
		{
			player.StartSyncMove(HashIDs.enterFlierRide,syncMove);
            syncTriggered = true;
            // The target mark is hidden one second after the ride starts.
            Invoke("DeactivateTargetMark", 1f);
		}
	}

    void DeactivateTargetMark()
    {
        if (targetMark != null)
        {
            targetMark.gameObject.SetActive(false);
        }
    }

    public void RemoveIfSliding()
    {
        // Only flyers that are unbroken and already sliding are removed.
        if (!broken)
        {
            if (sliding)
            {
                obstacle.obstacleManager.Remove(transform);
            }
        }
    }

    void OnRespawn()
    {
        RemoveIfSliding();
    }

    void OnMinigameEnd()
    {
        RemoveIfSliding();
    }
}
