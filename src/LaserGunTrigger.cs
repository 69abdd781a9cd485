/*
 * Runs a laser gun obstacle that lines its beam up on the running player's lane, charges, fires
 * for a set duration and damages the player whenever the per-frame raycaster reports a hit. A
 * static counter caps how many guns show at once. A gun that appears with the player in lane 0
 * blocks other obstacle triggers for 1.5 seconds, then subscribes Deactivate to the shared
 * OnActivate event, so the next trigger that activates switches it off. Lane changes toggle the
 * raycaster, and respawn and death notifications reset or freeze the beam.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(Obstacle))]
[RequireComponent(typeof(RaycastEveryFrame))]
public class LaserGunTrigger : ObstacleTrigger
{
    /// <summary>
    /// A gun entered while this many guns are counted on screen does nothing and stays untriggered.
    /// </summary>
    public static int maximumInstancesOnScreen = 2;

    public float appearDelay = 0.0f;
    public float duration = 3.0f;
    public float shootDelay = 0.5f;
    public GameObject laserGlow = null;
    public GameObject laserBeam = null;
    public Transform laserGroup;
    public Obstacle obstacle;
    public RaycastEveryFrame raycaster;
    public Animator animator;

    /// <summary>
    /// Shared by all guns: Activate raises it, and Deactivate or OnDisable lower it once per gun
    /// through onScreen; OnRespawn sets it to zero.
    /// </summary>
    public static int instancesOnScreen;

    private LaserBeamBuilder beamBuilder;
    private bool isActive = false;
    private GameObject fx;

    private int currentLane = 0;
    private bool onScreen;

    public Transform transform;

    protected override void Awake()
    {
        transform = gameObject.transform;
        playerMotor = Singlet<GameState>.Instance.playerMotor;

        if (obstacle == null)
        {
            obstacle = GetComponent<Obstacle>();
        }

        if (raycaster == null)
        {
            raycaster = GetComponent<RaycastEveryFrame>();
        }

        if(animator == null)
        {
            animator = GetComponent<Animator>();
        }

        // build or rebuild the group node
        if(laserGroup == null)
        {
            laserGroup = transform.GetChild(0);
        }
        beamBuilder = this.laserBeam.GetComponent<LaserBeamBuilder>();
        raycaster.OnCollision += this.OnCollisionHandler;
        obstacle.OnInit += OnInitHandler;
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");

        // instantiate the fx
        fx = (GameObject)GameObject.Instantiate(Resources.Load("FX/laserHitFlashFX"));
    }

    void OnEnable()
    {
        triggered = false;
        raycaster.enabled = false;
        laserBeam.SetActive(false);
        laserGlow.SetActive(false);
        fx.SetActive(false);

        Utils.ResetAnimatorParameters(animator);
        animator.SetTrigger(HashIDs.reset);
    }

    void OnDisable()
    {
        playerMotor.OnChangeLane -= OnChangeLaneHandler;
        raycaster.enabled = false;

        // A pending 1.5 second lockout is cut short by running AllowActivate now, so a disabled
        // gun does not leave other triggers blocked.
        if(IsInvoking("AllowActivate"))
        {
            CancelInvoke();
            AllowActivate();
        }

        // A respawn clears onScreen, so the handler is removed whether or not the gun is on screen.
        ObstacleTrigger.OnActivate -= Deactivate;

        if (onScreen)
        {
            if (currentLane == 0)
            {
                ObstacleTrigger.canActivate = true;
            }

            MasterAudio.StopSoundGroupOfTransform(transform, "laserGunLoop");
            instancesOnScreen--;
            onScreen = false;
        }
    }

    void OnTriggerEnter(Collider other)
    {
		Debug.Log("LaserGunTriggered by: " + other.name + " " + other.tag);
        // The triggered flag is set only when the gun actually starts, so an entry refused by the
        // instance cap can be retried on a later entry.
        if (this.triggered || playerMotor.state.dead || !playerMotor.state.running || !canActivate)
        {
            return;
        }

        if(instancesOnScreen < maximumInstancesOnScreen)
        {
            StartCoroutine(Activate());
            this.triggered = true;
        }
    }
    
    private void OnInitHandler()
    {
        this.transform.rotation = obstacle.parentModule.transform.rotation;
    }
    
    private void OnChangeLaneHandler()
    {
        // The raycaster stays on only while the beam fires and the player is in the lane the gun
        // locked onto.
        if(this.isActive && playerMotor.currentLane == currentLane)
        {
            raycaster.enabled = true;
        }
        else
        {
            raycaster.enabled = false;
        }
    }

    private void OnCollisionHandler()
    {
        // player is in the beam!
		MasterAudio.PlaySound3DAtTransformAndForget("laserCut", playerMotor.transform);
        bool gameOverTime = this.playerMotor.TakeDamage("laserGun", 1);
        this.fx.transform.position = raycaster.hitInfo.point;
        this.fx.SetActive(true);

        // After a hit that returns true, the gun stops following lane changes and stops
        // raycasting, so it reports no further hits.
        if(gameOverTime)
        {
            playerMotor.OnChangeLane -= OnChangeLaneHandler;
            raycaster.enabled = false;
        }
    }

    public IEnumerator Activate()
    {
        if (appearDelay > 0)
            yield return Yielders.Get(appearDelay);

        instancesOnScreen++;
        onScreen = true;
        currentLane = this.playerMotor.currentLane;

        // Shifts the beam from the obstacle's own lane to the player's: with the player in lane 2,
        // the obstacle in lane 0 and a lane width of 3, posX is (2 - 0) * 3 = 6, and the raycaster
        // gets the same offset.
        float posX = (currentLane - (int)obstacle.lane) * playerMotor.laneWidth;
        laserGroup.localPosition = new Vector3(posX, 0, 0);
        raycaster.positionOffset.x = posX;

        animator.SetBool(HashIDs.appear, true);

        Vector3 loc = this.transform.position + raycaster.positionOffset;

		MasterAudio.PlaySound3DAtTransformAndForget("laserGunEnter", transform);
        playerMotor.PlayLookback(obstacle.lane);

        // Activation is announced before the lock is taken, so a gun subscribed through
        // AllowActivate is switched off by this one appearing.
        if (ObstacleTrigger.OnActivate != null)
            ObstacleTrigger.OnActivate();

        if (currentLane == 0)
        {
            canActivate = false;
            Invoke("AllowActivate", 1.5f);
        }

        yield return Yielders.Get(shootDelay - 0.75f);

        laserGlow.SetActive(true);
        yield return Yielders.Get(0.25f);
		MasterAudio.PlaySound3DAtTransformAndForget("laserGunShoot", transform);
        yield return Yielders.Get(0.5f);
        
        var pos = this.transform.position;

        float elapsedTime = 0.0f;
        float nextCheckTime = 0.0f;
        // The beam length is re-measured about every 2 / speed seconds; at speed 20 that is every
        // 0.1 s.
        float checkEvery = 2f / playerMotor.speed;

        isActive = true;
        laserBeam.SetActive(true);

        AdjustBeamLength(pos);

        elapsedTime = 0.1f;
        yield return Yielders.Get(elapsedTime);

        playerMotor.OnChangeLane += OnChangeLaneHandler;
        OnChangeLaneHandler();

		MasterAudio.PlaySound3DAtTransformAndForget("laserGunLoop", transform);

        while (elapsedTime < duration)
        {
            if (elapsedTime > nextCheckTime)
            {
                AdjustBeamLength(pos);
                nextCheckTime = elapsedTime + checkEvery;
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        this.Deactivate();
    }

    public void Deactivate()
    {
        // A lane-0 gun whose lockout has ended is subscribed to OnActivate, so it unsubscribes
        // here; StopAllCoroutines halts Activate if another trigger calls this mid-sequence.
        if(currentLane == 0 && canActivate)
            ObstacleTrigger.OnActivate -= Deactivate;

        StopAllCoroutines();
        MasterAudio.StopSoundGroupOfTransform(transform, "laserGunLoop");

        isActive = false;
        laserBeam.SetActive(false);
        laserGlow.SetActive(false);
        playerMotor.OnChangeLane -= OnChangeLaneHandler;
        raycaster.enabled = false;
        animator.SetBool(HashIDs.appear, false);
		MasterAudio.PlaySoundAndForget("laserGunExit");
        // The onScreen check keeps the shared counter from dropping twice when Deactivate and
        // OnDisable both run.
        if (onScreen)
            instancesOnScreen--;
        onScreen = false;
    }

    void AdjustBeamLength(Vector3 pos)
    {
        // The beam reaches past the player by half the speed: a distance of 10 at speed 20 gives
        // 10 + 20 / 2 = 20.
        float length = this.playerMotor.GetDistance(pos) + playerMotor.speed / 2;
        raycaster.searchDistance = length;
        beamBuilder.length = length;
        beamBuilder.Rebuild();
    }

    void OnRespawn()
    {
        this.triggered = false;
        isActive = false;
        this.laserBeam.SetActive(false);
        this.laserGlow.SetActive(false);
        instancesOnScreen = 0;
        onScreen = false;
        animator.SetBool(HashIDs.appear, false);
		MasterAudio.StopAllOfSound("laserGun");
    }

    void OnPlayerDead()
    {
        if(isActive)
        {
            // catch the beam where the player died
            StopAllCoroutines();
            // Rebuilds the beam once, measured to a point one speed-length behind the gun along
            // the move direction, and leaves it showing without raycasting.
            AdjustBeamLength(this.transform.position - this.playerMotor.moveDirection * this.playerMotor.speed);
            isActive = false;
            raycaster.enabled = false;
            playerMotor.OnChangeLane -= OnChangeLaneHandler;
        }
    }

    void AllowActivate()
    {
        // Ends the lockout and subscribes Deactivate, so the next trigger that fires OnActivate
        // switches this gun off.
        canActivate = true;
        ObstacleTrigger.OnActivate += Deactivate;
    }
}
