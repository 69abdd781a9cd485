/*
 * Drives a guard obstacle that walks, turns toward its module's centre and swings a spear at the
 * player. Awake resolves components, hooks obstacle.OnInit and registers for player death and
 * respawn notifications. HandleInit randomises the trigger lead time and walk phase and picks a
 * facing. The first distance trigger runs PrepareToAttack, which slides the guard onto a lane and
 * re-arms the trigger. The next trigger calls Attack. Once broken, TakeDamage and the
 * spear-collider methods keep colliders and trail off.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections;

public class GuardAnimator : BreakableObstacle
{
    public Animator animator;
    public PlayerDistanceTrigger distanceTrigger;
    public Collider spearCollider;
    public TrailRenderer spearTrail;
    public Collider spearColliderLeft;
    public Collider spearColliderRight;
    public Obstacle obstacle;
    public FakeShadow spearShadowController;

    private bool facingRight, attacking;
    public Vector3 initPos;
    /// <summary>
    /// Base lead time read in Awake, so every HandleInit randomises from the same value instead of
    /// shrinking it again each time.
    /// </summary>
    private float triggerDistance;

    /// <summary>
    /// Walk distance per second of animation; HandleInit multiplies it by the random start time to
    /// move the guard ahead by the same amount.
    /// </summary>
    private float travelSpeed = 6.31f;

    protected override void Awake()
    {
        base.Awake();

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (distanceTrigger == null)
        {
            distanceTrigger = GetComponent<PlayerDistanceTrigger>();
        }

        if (obstacle == null)
        {
            obstacle = GetComponent<Obstacle>();
        }

        if (spearShadowController == null)
        {
            spearShadowController = GetComponent<FakeShadow>();
        }

        obstacle.OnInit += HandleInit;

        // Read before HandleInit or PrepareToAttack overwrite triggerSecondsEarlier.
        triggerDistance = distanceTrigger.triggerSecondsEarlier;

        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
    }

    void Update()
    {
        // remove when off the bottom of the screen
        if (transform.position.y < LevelBuilder.Instance.deathPlane)
        {
            obstacle.obstacleManager.Remove(transform);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Utils.ResetAnimatorParameters(animator);

        attacking = false;
        spearCollider.enabled = false;
        spearColliderLeft.enabled = false;
        spearColliderRight.enabled = false;
        if (spearTrail != null)
        {
            spearTrail.enabled = false;
        }
        // Taken on every enable; PrepareToAttack measures the walked distance from this point to
        // snap to a lane.
        initPos = transform.localPosition;

        spearShadowController.enabled = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (distanceTrigger != null)
        {
            // Removes the handler HandleInit adds, so repeated init and disable cycles don't stack
            // subscriptions.
            distanceTrigger.Triggered -= HandleTriggered;
        }
    }

    void HandleInit()
    {
        // With a base of 1.5 the lead becomes a value between 1.0 and 1.5 seconds.
        distanceTrigger.triggerSecondsEarlier = triggerDistance - Random.Range(0, 0.5f);
        distanceTrigger.Triggered += HandleTriggered;

        float time = Random.Range(0, 0.5f);
        // Starts the walk at a random normalized time and moves forward to match; a time of 0.2
        // moves the guard 0.2 × 6.31 = 1.262 units.
        animator.Play(HashIDs.navGuard, 0, time);
        transform.localPosition += transform.forward * time * travelSpeed;

        Vector3 posInRelationToModule = transform.InverseTransformPoint(obstacle.parentModule.position);
        // The guard faces the side the module's centre lies on; an x of exactly 0 keeps the
        // previous facing.
        if (posInRelationToModule.x < 0)
        {
            facingRight = false;
        }
        else if(0 < posInRelationToModule.x)
        {
            facingRight = true;
        }
    }

	void HandleTriggered()
	{
		// The first trigger starts the approach. Later ones, re-armed by PrepareToAttack or
		// OnRespawn, swing unless broken.
		if(!attacking)
		{
			StartCoroutine(PrepareToAttack());
			attacking = true;
		}
		else
		{
            if (!broken)
            {
                Attack();
            }
		}
	}

    public void ChangeDirection()
    {
        facingRight = !facingRight;
    }

    IEnumerator PrepareToAttack()
    {
        Vector3 currPos = transform.localPosition;
        Vector3 diff = currPos - initPos;
        Vector3 newPos = initPos;
        Vector3 parentRight = obstacle.parentModule.right;
        float val = 0;

        if (facingRight)
        {
            animator.SetBool(HashIDs.attEnterRight, true);
        }
        else
        {
            animator.SetBool(HashIDs.attEnterLeft, true);
        }

        // Snaps along whichever world axis the module's right vector mostly follows, so rotated
        // modules work too. With diff.x 3.1 and laneWidth 2.5, Round(1.24) is 1, giving an offset
        // of 2.5.
        if (Mathf.Abs(parentRight.x) > Mathf.Abs(parentRight.z))
        {
            val = Mathf.Round(diff.x / distanceTrigger.player.laneWidth) * distanceTrigger.player.laneWidth;
            newPos.x += val;
        }
        else
        {
            val = Mathf.Round(diff.z / distanceTrigger.player.laneWidth) * distanceTrigger.player.laneWidth;
            newPos.z += val;
        }

        // Lets one frame pass after setting the enter bool before re-arming the trigger and
        // turning.
        yield return null;

		// The swing trigger uses a fixed 1.2 second lead instead of the randomised one.
		distanceTrigger.triggerSecondsEarlier = 1.2f;
		distanceTrigger.StartChecking();

        if (facingRight)
        {
            transform.rotation = Quaternion.LookRotation(parentRight); 
        }
        else
        {
            transform.rotation = Quaternion.LookRotation(-parentRight);
        }


        spearShadowController.enabled = true;

        float t = 0;
        // t grows by deltaTime, so the slide takes about one second whatever the distance.
        while (t <= 1)
        {
            transform.localPosition = Vector3.Lerp(currPos, newPos, t);
            t += Time.deltaTime;
            yield return null;
        }
    }

    void Attack()
    {
		animator.SetBool(HashIDs.attEnterRight, false);
		animator.SetBool(HashIDs.attEnterLeft, false);
		
        animator.SetBool(HashIDs.attSwing, true);
        if (spearTrail != null)
        {
            spearTrail.enabled = true;
        }

        // While syncMoveActive is set, the swing and trail play but the spear cannot hit.
        if (!distanceTrigger.player.state.syncMoveActive)
        {
            spearCollider.enabled = true;
        }
    }

    override public void TakeDamage(WeaponTrigger wt = null)
    {
        base.TakeDamage(wt);

        // broken is set by the base TakeDamage. The no-argument calls below pass show 0, which
        // hides both side colliders.
        if (broken)
        {
            if (facingRight)
            {
                animator.SetTrigger(HashIDs.hitRight);
            }
            else
            {
                animator.SetTrigger(HashIDs.hitLeft);
            }
            spearCollider.enabled = false;
            ShowSpearCollidersRight();
            ShowSpearCollidersLeft();
            DisableTrail();

            MasterAudio.PlaySound3DFollowTransformAndForget("enemy_ouch", transform);
        }
    }

    public void RenderUseless()
    {
        BreakObject();
        spearCollider.enabled = false;
        DisableTrail();
    }

    public void OnPlayerDead()
    {
        if (attacking)
        {
            animator.SetBool(HashIDs.attSwing, false);
            // Called by name, so DisableTrail must keep its name and stay parameterless.
            Invoke("DisableTrail", 0.5f);
        }
    }

    public void OnRespawn()
    {
        if (attacking)
        {
            // Re-arms the trigger so a guard that was already attacking swings again after
            // respawn.
            distanceTrigger.StartChecking();
        }
    }

    public void DisableTrail()
    {
        if (spearTrail != null)
        {
            spearTrail.enabled = false;
        }
    }

    public void ShowSpearCollidersLeft(int show = 0)
    {
        // show 0 always hides; any other value shows the collider unless the guard is broken.
        if (show == 0)
        {
            spearColliderLeft.enabled = false;
            return;
        }
        if (broken)
        {
            return;
        }
        spearColliderLeft.enabled = true;
    }
    public void ShowSpearCollidersRight(int show = 0)
    {
        if (show == 0)
        {
            spearColliderRight.enabled = false;
            return;
        }
        if (broken)
        {
            return;
        }
        spearColliderRight.enabled = true;
    }

    public void DisableSpearCollider()
    {
        spearCollider.enabled = false;
    }
}
