#define __MASTER_AUDIO_PRESENT__
#define __KOCHAVA_ANALYTICS_PRESENT__
#define __NERD_FLURRY_PRESENT__

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
#if __MASTER_AUDIO_PRESENT__
using DarkTonic.MasterAudio;
#endif

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CharacterController))]

/// <summary>
/// Handles character motor functions
/// </summary>
public class CharacterMotor : MonoBehaviour
{
    [HideInInspector]
    public float baseSpeed = 10.0f; //Character base speed
    [HideInInspector]
    public Transform transform;

    //Public references
    public AnimatorOverrideController animatorOverrideController; //Compact list of animations to in char
    public float groundPlane;
    public PlayerLevelSpecifics[] levelSetSettings;

    public float originalSpeed = 10.0f;
    public float speed = 10.0f; //Character movement speed in units per second
    public float jumpHeight = 10.0f; //Character jumping height
    public float gravity = 9.8f;
    public float terminalVelocity = -120.0f;

    //In case character ever needed to speed up/slow down 
    public float speedMultiplier = 1.0f;
    public float jumpMultiplier = 1.0f;
    public float gravityMultiplier = 1.0f;

    private float velocity;

    //Actor specifics
    public Vector3 moveDirection = new Vector3(0.0f, 0.0f, 1.0f); //Forward
    public Vector3 directionVector = Vector3.zero; //Where character is heading after each move
    public Vector3 finalMoveVector = Vector3.zero; //Where character will end up after each move
    public float cameraLaneOffsetAmount = 0.2f;
    public PlayerState state = new PlayerState();

    [NonSerialized]
    public CharacterController controller;
    [NonSerialized]
    public Animator animator;
    [NonSerialized]
    public PowerUpper powerUpper;
    [NonSerialized]
    public TweenManager tweenManager;

    public FXHandler fxHandler;

    public GameObject shadow;

    //Camera specifics
    public CameraShake cameraShake;
    public CameraController cameraController;
    public Transform cameraTarget;

    //Time spend in air
    public float secondsInAir = 0;

    //Lane change specifics
    public float laneWidth = 1.6f; //How far apart character will move when chaning lanes
    public float laneChangeSpeed = 2.0f;

    //Corners turning
    public Vector3 turnPivot = Vector3.zero;
    public Vector3 turnAt = Vector3.zero;

    private Vector3 controllerCenter;
    private float controllerHeight;
    private float controllerRadius;

    [NonSerialized]
    public WeaponTrigger weaponTrigger;

    private PlayerState origState;
    public int currentModuleIndex;
    public int modulesCrossed;
    public int currentLane = 0; //Equals 0 when center, -1 when on left and 1 when on right
    public int previousLane = 0;
    public float currentOffset = 0; //Like currentLane but is a float and relates to position, not lane number
    public bool turnRight = false;
    public bool turnLeft = false;
    public float speedTurnTriggerDistance;
    private bool readyToTurn = false;
    private int turnIntoLane = 0;

    private Vector3 cameraTargetOrigPos;

    private float sideBumpTimer = 0;
    public float sideBumpTime = 0.5f; //Time delay in which consecutive side bumps = player dead.

    private bool wasGroundedLastFrame = false;
    private int syncMoveAnimHashID = 0;
    private SyncMove otherCharacterSyncMove;
    [HideInInspector]
    public bool forceSyncStartOnContact = false;
    public float sideBumpMinTime = 0.1f;

    public bool prepareToStopRunning = false;
    private bool userControlsDisabled = false;
    [HideInInspector]
    public bool shouldDodgeWhenGrounded = false;
    private bool shouldJumpWhenGrounded = false;

    private LevelModule currentModule;
    private Vector3 endOfModule;
    private Vector3 endOfModuleDirection = Vector3.forward;

    public bool collidingWithSpeedGround;
    private String causeOfFail = null;
    private Vector3 lastInAirVelocity = Vector3.zero;
    public bool swipeSuspended = false;
    public bool swipeUpSuspended = false;
    public bool swipeDownSuspended = false;
    public bool swipeLeftSuspended = false;
    public bool swipeRightSuspended = false;
    public bool tapSuspended = false;

    [NonSerialized]
    public RaycastEveryFrame rayCast;
    [NonSerialized]
    public ShootingManager shooter;
    [NonSerialized]
    public WarpController warpController;
    public bool skipsFirstRevive = false;

    public float stompHeight = 4.0f;
    public float flyerSyncJumpMultiplier = 2f;

    public float pullStarsCheckInterval = 0.1f;
    public float pullStarsRadius = 1.0f;
    private Collider[] hitColliders = new Collider[16];
    private RaycastHit standUpRayHit;
    private float rayCastLength;
    private bool mirroringControl = false;

    private bool checkForObstaclesBelow = false;

    public System.Action OnJumpStart;
    public System.Action OnJump;
    public System.Action OnChangeLane;
    public System.Action OnChangeLaneComplete;
    public System.Action OnLand;
    public System.Action OnDrop;
    public System.Action OnDodgeDown;
    public System.Action OnModuleCrossed;
    public System.Action<SyncMove> OnSyncMoveStart;

    private float startDeathPlane;
    private bool collidingWithDeathCollider = false;
    private bool disableInvulnerabilityWhenSafe = false;
    private float timeSinceLastStarPullCheck;
    private float desiredFrameTime;

    #region Game State Vars

    private GameState gameState;
    private LevelBuilder levelBuilder;

    #endregion

    private void Awake()
    {
        transform = gameObject.transform;
        gameState = Singlet<GameState>.Instance;
        levelBuilder = Singlet<LevelBuilder>.Instance;

        //Initialize required components
        if (controller == null) controller = GetComponent<CharacterController>();
        if (animator == null) animator = GetComponent<Animator>();
        if (powerUpper == null) powerUpper = GetComponent<PowerUpper>();
        if (tweenManager == null) tweenManager = GetComponent<TweenManager>();
        if (rayCast == null) rayCast = GetComponent<RaycastEveryFrame>();
        if (shooter == null) shooter = GetComponent<ShootingManager>();
        if (warpController == null) warpController = GetComponent<WarpController>();

        if (!animator)
        {
            if (Debug.isDebugBuild) { Debug.LogWarning("Animator has not been set"); }
            return;
        }

        if (animatorOverrideController != null)
        {
            animator.runtimeAnimatorController = animatorOverrideController;
        }

        if (fxHandler == null) fxHandler = GetComponent<FXHandler>();

        Camera cam = Camera.main;
        if (cameraShake == null) cameraShake = cam.GetComponent<CameraShake>();
        if (cameraController == null) cameraController = cam.transform.root.GetComponent<CameraController>();

        cameraTargetOrigPos = cameraTarget.localPosition;
        origState = (PlayerState)state.Clone();

        controllerCenter = controller.center;
        controllerHeight = controller.height;
        controllerRadius = controller.radius;

        //Just to make sure character is correctly set up...
        ResetCharacter();
        originalSpeed = baseSpeed;

        desiredFrameTime = 1.0f/Application.targetFrameRate;

        NotificationCenter.DefaultCenter.AddObserver(this, "OnSwipeUp");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnSwipeRight");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnSwipeLeft");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnSwipeDown");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnTap");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");
        NotificationCenter.DefaultCenter.AddObserver(this, "PauseGame");
        NotificationCenter.DefaultCenter.AddObserver(this, "UnPauseGame");
        NotificationCenter.DefaultCenter.AddObserver(this, "FirstModuleUnloaded");
    }

    private void Start()
    {
        levelBuilder = Singlet<LevelBuilder>.Instance;
        levelBuilder.OnCeilingChange += AdjustJumpHeights;
        startDeathPlane = levelBuilder.deathPlane;
    }

    private void OnDisable()
    {
        CancelInvoke();
    }

    private void FixedUpdate()
    {	
        if(state.dead)
        {
            if (!state.sinking)
            {
                if (transform.position.y > levelBuilder.deathPlane)
                {
                    directionVector.y = ApplyGravity(directionVector.y);
                    controller.Move(directionVector*Time.fixedDeltaTime);
                }
            }
        }
        else
        {
            speed = originalSpeed * speedMultiplier;

            if (prepareToStopRunning)
            {
                if (!userControlsDisabled)
                {
                    NotificationCenter.DefaultCenter.RemoveObserver(this, "OnSwipeUp");
                    NotificationCenter.DefaultCenter.RemoveObserver(this, "OnSwipeRight");
                    NotificationCenter.DefaultCenter.RemoveObserver(this, "OnSwipeLeft");
                    NotificationCenter.DefaultCenter.RemoveObserver(this, "OnSwipeDown");
                    NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");

                    userControlsDisabled = true;
                }

                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Base.navRun"))
                {
                    StopRunning();
                    prepareToStopRunning = false;
                }
            }

            if (state.running)
            {
                if (!tweenManager.tweening)
                {
                    MoveCharacter(moveDirection);
                }
                else
                {
                    if (state.laneChangeActive)
                    {
                        TransitionLane();
                    }
                }

                if (readyToTurn && ShouldCharacterTurn())
                {
                    TurnCorner();
                }
            }
            else if (state.runningInPlace)
            {
                MoveCharacterInPlace(true);
            }

            if (!readyToTurn)
            {
                SetCameraTargetOffset();
            }

            SetAnimState();

            if (state.inAir && !powerUpper.IsPullingPickupItems())
            {
                if (timeSinceLastStarPullCheck >= pullStarsCheckInterval)
                {
                    PullPickupItems(pullStarsRadius);
                    timeSinceLastStarPullCheck = 0.0f;
                }
                else
                {
                    timeSinceLastStarPullCheck += Time.fixedDeltaTime;
                }
            }

            if(disableInvulnerabilityWhenSafe && state.invulnerable)
            {
                DisableInvulnerability();
            }
        }
	}

    private void MoveCharacter(Vector3 direction)
    {
        if(velocity != speed)
        {
            velocity = Mathf.Min(velocity + 0.5f, speed);
        }

        if (controller.isGrounded)
        {
            directionVector = direction;
            directionVector.y -= 1;
            directionVector *= velocity;
            secondsInAir = 0;
        }
        else
        {
            if (transform.position.y <= levelBuilder.deathPlane)
            {
                PlayerDead();
            }

            directionVector.x = direction.x*velocity;
            directionVector.z = direction.z * velocity;

            if (shouldDodgeWhenGrounded && state.dropEnabled)
            {
                directionVector.y = DropDown();
            }
            else if (directionVector.y > terminalVelocity)
            {
                directionVector.y = ApplyGravity(directionVector.y);
            }
        }

        if (state.jump && !animator.GetBool(HashIDs.dodgeDown))
        {
            directionVector.y = jumpHeight * jumpMultiplier;
            state.jump = false;
            state.jumping = true;
        }

        if (state.laneChangeActive)
        {
            finalMoveVector = directionVector * Time.fixedDeltaTime + TransitionLane();
        }
        else
        {
            finalMoveVector = directionVector * Time.fixedDeltaTime;
        }

        //Finally move character
        controller.Move(finalMoveVector);
    }

    private void MoveCharacterInPlace(bool floatInAir = true)
    {
        if (!floatInAir)
        {
            if (velocity != speed)
            {
                velocity = Mathf.Min(velocity + 0.5f, speed);
            }

            if (controller.isGrounded)
            {
                directionVector = new Vector3(0, -velocity, 0);
                secondsInAir = 0;
            }
            else
            {
                if (transform.position.y <= levelBuilder.deathPlane)
                {
                    PlayerDead();
                }

                if (shouldDodgeWhenGrounded && state.dropEnabled)
                {
                    directionVector.y = DropDown();
                }
                else if (directionVector.y > terminalVelocity)
                {
                    directionVector.y = ApplyGravity(directionVector.y);
                }
            }

            if (state.jump && !animator.GetBool(HashIDs.dodgeDown))
            {
                directionVector.y = jumpHeight * jumpMultiplier;
                state.jump = false;
                state.jumping = true;
            }
        }

        if (state.laneChangeActive)
        {
            finalMoveVector = TransitionLane();
        }
        else
        {
            finalMoveVector = Vector3.zero;
        }

        controller.Move(finalMoveVector);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("DeathCollider"))
        {
            TakeDamage(other.transform.root.name);
        }
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (state.dead || state.sinking) { return; }

        Collider collider = hit.collider;
        Vector3 angle = hit.moveDirection;

        collidingWithDeathCollider = false;

        if (collider.CompareTag("DeathCollider"))
        {
            collidingWithDeathCollider = true;

            if (state.strugglingWind)
            {
                Rigidbody r = hit.rigidbody;
                if (r == null || r.velocity.sqrMagnitude < 9.0f)
                {
                    //Ignore character collisions that aren't converyor belts or are outside WindTunnel
                    return;
                }
            }

            if (Debug.isDebugBuild) { Debug.Log("collided with: " + hit.transform.name + " at: " + hit.transform.root.name + " angle: " + angle); }

            if (state.runningInPlace && state.miniGameActive)
            {
                NotificationCenter.DefaultCenter.PostNotification(this, "OnMinigameEnd");
                return;
            }

            bool shieldOn = powerUpper.IsPowerActive(ItemType.Shield);

            if (state.invulnerable || powerUpper.IsPowerActive(ItemType.Speed))
            {
                if (angle != -transform.up)
                {
                    powerUpper.AddToDisabledList(collider);
                    ShakeCamera(1.0f, 0.2f);
                }

                return;
            }

            if (forceSyncStartOnContact)
            {
                SyncMove sm = collider.GetComponent<SyncMove>();

                if (state.syncMoveEnabled && !state.syncMoveActive && sm != null)
                {
                    StartSyncMove(sm);
                }
            }
            else if(angle == -transform.up)
            {
                SyncMove sm = collider.GetComponent<SyncMove>();

                if(state.syncMoveEnabled && !state.syncMoveActive && sm != null)
                {
                    StartSyncMove(sm);
                }
                else if (collider.name == "crystalSmall(Clone)" && !state.syncMoveActive)
                {
                    if(Debug.isDebugBuild) { Debug.Log("collided with: " + hit.transform.root.name + " angle: " + angle.ToString()); }

                    PlayerDead(collider.transform.root.name);

                    if(MasterAudio.SoundsReady)
                    {
                        MasterAudio.PlaySound3DAtTransformAndForget("bump", transform);
                    }
                    
                    return;
                }
            }
            else
            {
                if (shieldOn)
                {
                    if (angle == -transform.up)
                    {
                        return;
                    }
                    else
                    {
                        powerUpper.AddToDisabledList(collider);
                        ShakeCamera(1.0f, 0.2f);
                        ((PowerUpShield)powerUpper.GetPowerUp(ItemType.Shield)).Deactivate(true, 0.5f);
                        return;
                    }
                }
                else
                {
                    if (state.syncMoveActive)
                    {
                        if (angle == this.transform.forward)
                        {
                            MakeInvulnerable(0.2f);        //Give player a short invulnerability, so he won't get killed after SyncMove gets disabled
                            powerUpper.AddToDisabledList(collider);
                            ShakeCamera(1.5f, 0.3f);
                            EndSyncMove();
                            return;
                        }
                    }
                    else
                    {
                        if (angle == this.transform.forward)
                        {
                            PlayerDead(collider.transform.root.name);

                            Obstacle obstacle = collider.GetComponent<Obstacle>();

                            //When hitting a break-able obstacle, make obstacle lean towards the side
                            //the character hit it
                            if(obstacle != null && obstacle.breakableObstacle != null && obstacle.breakableObstacle is IBumpable)
                            {
                                IBumpable bumpable = obstacle.breakableObstacle as IBumpable;

                                float facingDot = Vector3.Dot(this.transform.forward, obstacle.transform.forward);

                                if(facingDot > 0.0f)
                                {
                                    bumpable.BumpBack();
                                }
                                else
                                {
                                    bumpable.BumpFront();
                                }
                            }

                            if (MasterAudio.SoundsReady)
                            {
                                MasterAudio.PlaySound3DAtTransformAndForget("bump", transform);
                            }

                            return;
                        }
                    }
                }
            }
        }

        else
        {
            //collision is with something that's not a DeathCollider
            if (collider.CompareTag("WallCollider"))
            {
                bool shieldOn = powerUpper.IsPowerActive(ItemType.Shield);

                if (state.invulnerable || shieldOn || powerUpper.IsPowerActive(ItemType.Speed))
                {
                    powerUpper.AddToDisabledList(collider);
                    ShakeCamera(1.0f, 0.2f);

                    if(shieldOn)
                    {
                        ((PowerUpShield)powerUpper.GetPowerUp(ItemType.Shield)).Deactivate(true, 0.5f);
                    }
                    
                    return;
                }
            }
        }
        
        if(collider.CompareTag("SpeedGround"))
        {
            collidingWithSpeedGround = true;
        }
        else
        {
            collidingWithSpeedGround = false;
        }

        if (!collider.CompareTag("GroundCollider"))
        {
            if(gameState.playStats.elapsedTime < sideBumpTimer + sideBumpTime && !state.syncMoveActive && angle != -transform.up
            && !powerUpper.IsPowerActive(new ItemType[] {ItemType.Shield, ItemType.Speed}))
            {
                //Hit the same object twice within given time limit. Normally means character hit it's side first and then back
                if(Debug.isDebugBuild) { Debug.Log("collided twice with: " + hit.transform.root.name + " angle: " + angle.ToString()); }

                PlayerDead(collider.transform.root.name);

                if (MasterAudio.SoundsReady)
                {
                    MasterAudio.PlaySound3DAtTransformAndForget("bump", transform);
                }
            }
            else if((moveDirection.z != 0 && angle.x != 0) || (moveDirection.x != 0 && angle.z != 0))
            {
                //Colliding with left or right wall. Since wall is not tagged as a deathcollider, we need to check colliders angle.
                //Some colliders, like the android space pod, have their pivot located in the center, instead of at the bottom, which
                //means they may not be tagged as DeathCollider, but are still there
                if (state.laneChangeActive)
                {
                    if (gameState.playStats.elapsedTime >= sideBumpTimer + sideBumpMinTime)
                    {
                        SideBump();
                    }
                }
                else
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("side collision with: " + collider.transform.root.name + " collider: " + collider.name + " angle: " + angle.ToString());
                    }

                    PlayerDead(collider.transform.root.name);
                }
            }
            else if(angle == moveDirection && !collider.CompareTag("GroundCollider"))
            {
                //Colliding with an object that's between lanes. It's not a death collider, probably
                //a standing mannequin or something.

                if (Debug.isDebugBuild)
                {
                    Debug.Log("head on collision with: " + hit.transform.root.name + " collider: " + collider.name + " same as move angle: " + angle.ToString());
                }

                PlayerDead(collider.transform.root.name);

                if (MasterAudio.SoundsReady)
                {
                    MasterAudio.PlaySound3DAtTransformAndForget("bump", transform);
                }
            }
        }
        else
        {
            //hit.normal allows for correct play of land detection on sloped surfaces
            if (controller.isGrounded)
            {
                groundPlane = transform.localPosition.y;
                levelBuilder.deathPlane = groundPlane + startDeathPlane;
            }
        }

        if(!wasGroundedLastFrame && MasterAudio.SoundsReady && !state.invulnerable)
        {
            MasterAudio.PlaySound3DAtTransformAndForget("land", transform);
        }
    }

    public bool TakeDamage(string colliderName = null, float deathAnimVariation = 1.0f)
    {
        if (state.runningInPlace && state.miniGameActive)
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "OnMinigameEnd");
            return false;
        }

        if (state.running && !state.dead)
        {
            bool shieldOn = powerUpper.IsPowerActive(ItemType.Shield);

            if (shieldOn)
            {
                ShakeCamera(1.0f, 0.2f);
                ((PowerUpShield)powerUpper.GetPowerUp(ItemType.Shield)).Deactivate(true, 0.5f);
            }
            else if (state.invulnerable || powerUpper.IsPowerActive(ItemType.Speed))
            {
                ShakeCamera(1.0f, 0.2f);
            }
            else
            {
                if (state.syncMoveActive)
                {
                    ShakeCamera(1.5f, 0.3f);
                    MakeInvulnerable(0.2f);
                    EndSyncMove();
                }
                else
                {
                    ShakeCamera(1.5f, 0.3f);
                    PlayerDead(colliderName, deathAnimVariation);
                    fxHandler.PlayFX(6);
                    return true;
                }
            }
        }

        return false;
    }

    private float ApplyGravity(float val)
    {
        secondsInAir += Time.fixedDeltaTime;
        val -= gravity * gravityMultiplier * (secondsInAir*secondsInAir * Time.timeScale);

        return val;
    }

    public float DropDown()
    {
        //Stomp attack

        if (!state.syncMoveActive)
        {
            if(state.stompEnabled && !Physics.Raycast(transform.position + controller.center, -Vector3.up, stompHeight, 256))
            {
                powerUpper.Activate(ItemType.Stomp);
                shouldDodgeWhenGrounded = false;
            }

            fxHandler.PlayFX(5);

            EnableWeapon(new Vector3(0.0f, -0.5f, 0.0f), 0.0f, WeaponType.Feet);
            StandUp();
        }

        state.dropEnabled = false;

        if(OnDrop != null)
        {
            OnDrop();
        }
        return terminalVelocity * 0.5f;
    }

    public void ChangeLane(Lane lane)
    {
        int newLane = (int)lane;

        if(newLane == currentLane)
        {
            return;
        }

        if(newLane > currentLane)
        {
            int laneDiff = newLane - currentLane;

            for (int i = 0; i < laneDiff; i++)
            {
                ChangeLaneToRight();
            }
        }
        else
        {
            int laneDiff = currentLane - newLane;

            for (int i = 0; i < laneDiff; i++)
            {
                ChangeLaneToLeft();
            }
        }
    }

    private void ChangeLaneToRight()
    {
        if(currentLane < 1)
        {
            state.laneChangeActive = true;
            previousLane = currentLane;
            currentLane++;

            if (rayCast.collided
                && rayCast.hitInfo.distance < speed / 4.0f
                && rayCast.hitInfo.collider.CompareTag("DeathCollider"))
            {
                controller.radius = 0.1f;

                //Force a spin
                if (!animator.GetBool(HashIDs.spinRight))
                {
                    SetAnimBool(HashIDs.transRight, false);
                    SetAnimBool(HashIDs.transLeft, false);
                    SetAnimBool(HashIDs.spinRight, true);
                    SetAnimBool(HashIDs.spinLeft, false);

                    StartCoroutine(GrantScorePoints(100, "Awesome!\n"));
                    gameState.playStats.quickEvades++;

                    MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 0.4f, UnityEngine.Random.Range(0.8f, 1.2f), 0.0f, "whip1" );
                }
            }
            else if(!animator.GetBool(HashIDs.transRight))
            {
                SetAnimBool(HashIDs.transRight, true);
                SetAnimBool(HashIDs.transLeft, false);
                SetAnimBool(HashIDs.spinRight, false);
                SetAnimBool(HashIDs.spinLeft, false);

                MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 0.2f, UnityEngine.Random.Range(0.7f, 1f), 0.0f, "whip1");
            }

            if(OnChangeLane != null)
            {
                OnChangeLane();
            }
        }
    }

    private void ChangeLaneToLeft()
    {
        if (currentLane > -1)
        {
            state.laneChangeActive = true;
            previousLane = currentLane;
            currentLane--;

            if (rayCast.collided
                && rayCast.hitInfo.distance < speed / 4.0f
                && rayCast.hitInfo.collider.CompareTag("DeathCollider"))
            {
                controller.radius = 0.1f;

                //Force a spin
                if (!animator.GetBool(HashIDs.spinLeft))
                {
                    SetAnimBool(HashIDs.transRight, false);
                    SetAnimBool(HashIDs.transLeft, false);
                    SetAnimBool(HashIDs.spinRight, false);
                    SetAnimBool(HashIDs.spinLeft, true);

                    StartCoroutine(GrantScorePoints(100, "Awesome!\n"));
                    gameState.playStats.quickEvades++;

                    MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 0.4f, UnityEngine.Random.Range(0.8f, 1.2f), 0.0f, "whip1");
                }
            }
            else if (!animator.GetBool(HashIDs.transLeft))
            {
                SetAnimBool(HashIDs.transRight, false);
                SetAnimBool(HashIDs.transLeft, true);
                SetAnimBool(HashIDs.spinRight, false);
                SetAnimBool(HashIDs.spinLeft, false);

                MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 0.2f, UnityEngine.Random.Range(0.7f, 1f), 0.0f, "whip1");
            }

            if (OnChangeLane != null)
            {
                OnChangeLane();
            }
        }
    }

    public void SideBump()
    {
        ReverseLaneChange();

        sideBumpTimer = gameState.playStats.elapsedTime;
        ShakeCamera(0.7f, 0.5f);

        if(MasterAudio.SoundsReady)
        {
            MasterAudio.PlaySound3DAtTransformAndForget("bump", transform);
        }
    }

    public void SideBump(Lane goBackTolane)
    {
        ChangeLane(goBackTolane);

        sideBumpTimer = gameState.playStats.elapsedTime;
        ShakeCamera(0.7f, 0.5f);

        if(MasterAudio.SoundsReady)
        {
            MasterAudio.PlaySound3DAtTransformAndForget("bump", transform);
        }
    }

    public void ReverseLaneChange()
    {
        int tmpLaneNumber = previousLane;

        state.laneChangeActive = true;
        previousLane = currentLane;
        currentLane = tmpLaneNumber;

        if(currentLane - previousLane > 0)
        {
            SetAnimBool(HashIDs.transRight, true);
            SetAnimBool(HashIDs.transLeft, false);
        }
        else
        {
            SetAnimBool(HashIDs.transRight, false);
            SetAnimBool(HashIDs.transLeft, true);
        }
    }

    private void SetCameraTargetOffset()
    {
        Vector3 tmpPos = cameraTarget.localPosition;
        cameraTarget.localPosition = new Vector3(-currentOffset * cameraLaneOffsetAmount, tmpPos.y, tmpPos.z);
    }

    private Vector3 TransitionLane()
    {
        if(currentOffset != currentLane * laneWidth)
        {
            int intDir = currentLane - previousLane;

            if(state.running)
            {
                float moveX = Mathf.Abs(moveDirection.x);
                float moveZ = Mathf.Abs(moveDirection.z);

                if (moveX > moveZ) //we're moving along the X-axis
                {
                    currentOffset = -moveDirection.x * (transform.localPosition.z - turnPivot.z);
                }
                else if (moveZ > moveX) //we're moving along the Z-axis
                {
                    currentOffset = moveDirection.z * (transform.localPosition.x - turnPivot.x);
                }
                else //turning
                {
                    currentOffset = transform.localPosition.x - turnPivot.x;
                }
            }
            else if(state.runningInPlace)
            {
                currentOffset = transform.localPosition.x;
            }

            float constantVelocity = speed * laneChangeSpeed * Time.fixedDeltaTime;

            currentOffset = currentOffset + intDir * constantVelocity;

            //non-accurate fix for overshooting the destination point 
            if(currentLane < 0 && currentOffset < -laneWidth)
            {
                constantVelocity += currentOffset + laneWidth;
                currentOffset = -laneWidth;
            }
            else if(currentLane > 0 && currentOffset > laneWidth)
            {
                constantVelocity -= currentOffset - laneWidth;
                currentOffset = laneWidth;
            }
            else if(currentLane == 0)
            {
                if (intDir > 0 && currentOffset > 0)
                {
                    constantVelocity -= currentOffset;
                    currentOffset = 0;
                }
                else if (intDir < 0 && currentOffset < 0)
                {
                    constantVelocity += currentOffset;
                    currentOffset = 0;
                }
            }

            return transform.right * intDir * constantVelocity;
        }
        else
        {
            if (state.laneChangeActive)
            {
                state.laneChangeActive = false;
                SetAnimBool(HashIDs.transLeft, false);
                SetAnimBool(HashIDs.transRight, false);
                SetAnimBool(HashIDs.spinLeft, false);
                SetAnimBool(HashIDs.spinRight, false);

                if(OnChangeLaneComplete != null)
                {
                    OnChangeLaneComplete();
                }
            }
        }

        return Vector3.zero;
    }

    public void PushUp()
    {
        if(powerUpper.IsSpeedActive() || powerUpper.IsPowerActive(ItemType.Shield))
        {
            return;
        }
    }

    public void PrepForTurn()
    {
        readyToTurn = false;
        int dir = 0;

        if (turnRight)
        {
            dir = -1;
        }
        else
        {
            dir = 1;
        }

        if(!state.syncMoveActive)
        {
            EnableWeapon(new Vector3(0, 0.4f, 0.4f), 0.0f, WeaponType.Feet);
        }

        Vector3 targetPos = turnPivot + (((currentLane * dir) * laneWidth) * moveDirection);

        Vector3 moveDiff = Vector3.Scale(targetPos - transform.position, moveDirection);

        if(moveDiff.z > 0.00001f || moveDiff.x > 0.00001f)
        {
            turnAt = targetPos;
            turnIntoLane = currentLane;
            readyToTurn = true;
        }
        else
        {
            moveDiff = Vector3.Scale(turnPivot - transform.position, moveDirection);

            if(moveDiff.z > 0.00001f || moveDiff.x > 0.00001f)
            {
                turnAt = turnPivot;
                turnIntoLane = 0;
                readyToTurn = true;
            }
            else
            {
                if(Mathf.Abs(moveDiff.z + moveDiff.x) < laneWidth)
                {
                    turnAt = turnPivot + (laneWidth * moveDirection);
                    turnIntoLane = dir;
                    readyToTurn = true;
                }
            }
        }

        if(readyToTurn)
        {
            if(turnRight)
            {
                SetAnimBool(HashIDs.turnRight, true);
            }
            else
            {
                SetAnimBool(HashIDs.turnLeft, true);
            }

            if(controller.isGrounded && !powerUpper.IsPowerActive(ItemType.Speed))
            {
                fxHandler.PlayFX(1, false, new Vector3(0, 0, -0.5f), Vector3.zero, transform);
                fxHandler.PlayFX(2, false, new Vector3(0, 0, -0.3f), Vector3.zero, transform);

                if(MasterAudio.SoundsReady)
                {
                    MasterAudio.PlaySound3DFollowTransformAndForget("slide", transform);
                }
            }
        }

        float duration;
        

        if (moveDiff.z > moveDiff.x)
        {
            duration = Mathf.Abs(turnAt.z - transform.position.z) / (speed);
        }
        else
        {
            duration = Mathf.Abs(turnAt.x - transform.position.x) / (speed);
        }

        if(readyToTurn)
        {
            state.laneChangeEnabled = false;
        }

        Vector3 camTargetPos = new Vector3(0, cameraTarget.localPosition.y, -turnIntoLane * dir * laneWidth * cameraLaneOffsetAmount);
        StartCoroutine(TweenPosition(cameraTarget, camTargetPos, duration, EaseType.Out));
        StartCoroutine(TweenRotation(cameraTarget, dir * -transform.right, duration, EaseType.Out));
    }

    private IEnumerator TweenPosition(Transform obj, Vector3 destination, float duration, EaseType easeType, bool worldPosition = false)
    {
        if(duration == 0)
        {
            if(worldPosition)
            {
                obj.position = destination;
            }
            else
            {
                obj.localPosition = destination;
            }

            yield break;
        }

        float t = 0.0f;
        float lerpSpeed = 1 / duration;
        Vector3 origPos;

        if(worldPosition)
        {
            origPos = obj.position;
        }
        else
        {
            origPos = obj.localPosition;
        }
		
		
		if(worldPosition)
        {
            while (t < 1.0f)
            {
                if(!readyToTurn)
                {
                    break;
                }

                t += lerpSpeed * Time.fixedDeltaTime;

                if (t > 1.0f)
                {
                    t = 1.0f;
                }

                obj.position = Vector3.Lerp(origPos, destination, Utils.Ease(t, easeType));
                yield return null;
            }
        }
		else
		{
			while (t < 1.0f)
            {
                if(!readyToTurn)
                {
                    break;
                }

                t += lerpSpeed * Time.fixedDeltaTime;

                if (t > 1.0f)
                {
                    t = 1.0f;
                }

                obj.localPosition = Vector3.Lerp(origPos, destination, Utils.Ease(t, easeType));
                yield return null;
            }
		}
    }

    private IEnumerator TweenRotation(Transform obj, Vector3 lookAt, float duration, EaseType easeType)
    {
        if(duration == 0)
        {
            obj.rotation = Quaternion.LookRotation(lookAt);
            yield break;
        }

        Vector3 objForward = obj.forward;
        float t = 0.0f;
        float lerpSpeed = 1/ duration;

        while (t < 1.0f)
        {
            if(!readyToTurn)
            {
                break;
            }

            t += lerpSpeed * Time.fixedDeltaTime;

            if (t > 1.0f)
            {
                t = 1.0f;
            }

            obj.rotation = Quaternion.LookRotation(Vector3.Lerp(objForward, lookAt, Utils.Ease(t, easeType)));
            yield return null;
        }
    }

    private bool ShouldCharacterTurn()
    {
        Vector3 v3 = Vector3.Scale(turnAt - transform.position, moveDirection);

        float buffer = speed * 0.02f;

        float absX = Mathf.Abs(moveDirection.x);
        float absZ = Mathf.Abs(moveDirection.z);
        float dist = 0;

        if(absZ > absX)
        {
            dist = v3.z;
        }
        else
        {
            dist = v3.x;
        }

        if (dist <= buffer)
        {
            return true;
        }

        if (dist <= speedTurnTriggerDistance * speed && powerUpper.IsPowerActive(ItemType.Speed))
        {
            if(turnRight)
            {
                SetAnimBool(HashIDs.preTurnRight, true);
            }
            else if(turnLeft)
            {
                SetAnimBool(HashIDs.preTurnLeft, true);
            }
        }

        return false;
    }


    private void TurnCorner()
    {
        state.laneChangeEnabled = true;

        SetAnimBool(HashIDs.turnLeft, false);
        SetAnimBool(HashIDs.turnRight, false);
        SetAnimBool(HashIDs.preTurnLeft, false);
        SetAnimBool(HashIDs.preTurnRight, false);

        if (powerUpper.IsPowerActive(ItemType.Speed))
        {
            if(turnRight)
            {
                animator.SetTrigger(HashIDs.hoverTurnRight);
            }
            else if(turnLeft)
            {
                animator.SetTrigger(HashIDs.hoverTurnLeft);
            }
        }

        Vector3 angleAxis = Vector3.up;

        if(turnRight)
        {
            angleAxis = -angleAxis;
        }

        Vector3 pivot = Vector3.Scale(turnAt - transform.position, new Vector3(Mathf.Abs(moveDirection.x), 0, Mathf.Abs(moveDirection.z)));

        SetCurrentLane(turnIntoLane, true);
        turnLeft = false;
        turnRight = false;
        moveDirection = Vector3.Cross(moveDirection, angleAxis);
        transform.rotation = Quaternion.LookRotation(moveDirection, Vector3.up);
        transform.position += pivot;
        readyToTurn = false;

        Invoke("DisableWeapon", 0.2f);

        cameraTarget.localRotation = Quaternion.identity;
        cameraTarget.localPosition = new Vector3(laneWidth * -currentLane * cameraLaneOffsetAmount, cameraTarget.localPosition.y, 0);
        MasterAudio.StopSoundGroupOfTransform(transform, "slide");
        fxHandler.StopFX(1);
        fxHandler.StopFX(2);
    }

    public void SetCurrentLane(int lane, bool setOffset = false)
    {
        if(currentLane != lane)
        {
            previousLane = currentLane;
            currentLane = lane;

            if(setOffset)
            {
                currentOffset += (currentLane - previousLane) * laneWidth;
            }
        }
    }

    public void DodgeDown()
    {
        //aborts pending StandUp if player quickly presses down
        CancelInvoke("StandUp");
        LieDown(0.87f);

        if(!state.syncMoveActive)
        {
            EnableWeapon(new Vector3(0, 0.4f, 1f), 0.0f, WeaponType.Feet);
        }

        if(animator.GetBool(HashIDs.dodgeDown) && !state.syncMoveActive)
        {
            animator.Play(HashIDs.navDodgeDown, 0, 0);
        }
        else
        {
            SetAnimBool(HashIDs.transLeft, false);
            SetAnimBool(HashIDs.transRight, false);
            SetAnimBool(HashIDs.jumping, false);
            SetAnimBool(HashIDs.jumpingBig, false, true);
            SetAnimBool(HashIDs.dodgeDown, true);

            if(state.syncMoveActive)
            {
                SetAnimFloat(HashIDs.variation, 1.0f);
            }
        }
        fxHandler.PlayFX(2, false, new Vector3(0, 0, 0.7f), Vector3.zero, transform);

        shouldDodgeWhenGrounded = false;
        state.dodgeDownActive = true;

        MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 1.0f, UnityEngine.Random.Range(0.8f, 1f), 0.0f, "whip2" );

        if(OnDodgeDown != null)
        {
            OnDodgeDown();
        }
    }

    public void LieDown(float duration = 0)
    {
        CancelInvoke("StandUp");

        if (controller.height > 0.6f)
        {
            controller.height = 0.6f;
        }

        //Find new position center in respect to new height and pivot point 
        controller.center = new Vector3(controllerCenter.x, 0.3f, controllerCenter.z);

        if (controller.radius > 0.3f)
        {
            controller.radius = 0.3f;
        }

        state.standingUp = false;

        if (duration > 0)
        {
            Invoke("StandUp", duration);
        }
    }

    public void StandUp()
    {
        if(!state.dead)
        {
            float standingPivotY = controllerHeight - controllerCenter.y;
            float capsuleCenterY = controllerHeight - controllerCenter.y - (controller.height - controller.center.y);
            
            if(capsuleCenterY > 0)
            {
                rayCastLength = standingPivotY + (controller.center.y - controllerCenter.y);

                if(Physics.Raycast(transform.position + controller.center, -Vector3.up, out standUpRayHit, rayCastLength, 2305))
                {
                    transform.position = standUpRayHit.point;
                }
            }
        }

        if (state.dodgeDownActive)
        {
            state.dodgeDownActive = false;
            SetAnimBool(HashIDs.dodgeDown, false);

            if(!animator.GetBool(HashIDs.isFalling))
            {
                DisableWeapon();
            }
            
            fxHandler.StopFX(2);
        }

        controller.height = controllerHeight;
        controller.center = controllerCenter;
        controller.radius = controllerRadius;
        state.standingUp = true;
    }

    public void CancelJumpWhenGrounded()
    {
        shouldJumpWhenGrounded = false;
    }

    public void JumpWhenGrounded(float timeWindow = 0)
    {
        shouldJumpWhenGrounded = true;

        if (timeWindow > 0)
        {
            Invoke("CancelJumpWhenGrounded", timeWindow);
        }
    }

    public void Jump()
    {
        if(OnJumpStart != null)
        {
            if(Debug.isDebugBuild) { Debug.Log("OnBeforeJump was TRIGGERED"); }
            OnJumpStart();
        }

        CancelJumpWhenGrounded();
        shouldDodgeWhenGrounded = false;

        //Cancel pending StandUp to avoid problems when jumping quickly
        CancelInvoke("StandUp");

        if (!state.standingUp)
        {
            StandUp();
        }

        state.inAir = true;
        SetAnimBool(HashIDs.isFalling, false);
        SetAnimBool(HashIDs.isGrounded, false);
        SetAnimBool(HashIDs.transLeft, false);
        SetAnimBool(HashIDs.transRight, false);

        //Force star pull check next fixed update
        timeSinceLastStarPullCheck = pullStarsCheckInterval;

        SetAnimFloat(HashIDs.jumpType, 0, true);

        if (state.barJumpEnabled && state.barJumpActive)
        {
            SetAnimBool(HashIDs.jumpingBig, true);
        }
        else
        {
            if(state.vaultEnabled && ((state.vaultActive && tweenManager.IsTweenReady("vault")) || (state.rollActive  && tweenManager.IsTweenReady("pushOut"))))
            {
                if(state.rollActive)
                {
                    SetAnimBool(HashIDs.roll, true, true);
                }
                else
                {
                    SetAnimBool(HashIDs.vault, true, true);
                }
                controller.height = controllerHeight*0.25f;
                controller.center = new Vector3(controllerCenter.x, 1.25f, controllerCenter.z);
                state.standingUp = false;
                state.vaultActive = false;
                state.rollActive = false;

                EnableWeapon(new Vector3(0.0f, 0.4f, 0.4f), 0.0f, WeaponType.Feet);

                MasterAudio.PlaySound3DFollowTransformAndForget("player_jump", transform);
            }
            else if (state.wallRunEnabled && state.wallRunActive)
            {
                if( animator.GetBool(HashIDs.wallRunLeft) || animator.GetBool(HashIDs.wallRunRight))
                {
                    if (Debug.isDebugBuild) { Debug.Log("Wallrun - already on the wall"); }
                    if (tweenManager.tweening)
                    {
                        tweenManager.StopTween("wallRun");
                    }

                    if (!tweenManager.IsTweenReady())
                    {
                        if (UnityEngine.Random.Range(0, 2) == 1)
                        {
                            SetAnimBool(HashIDs.jumpOffWall, true, true);
                        }
                        else
                        {
                            SetAnimBool(HashIDs.jumping, true, true);
                        }
                    }
                    else
                    {
                        SetAnimBool(HashIDs.jumping, true, true);
                        CancelInvoke("TurnOffJumpAnimFlag");
                        state.laneChangeActive = true;
                        swipeSuspended = true;
                        state.dodgeDownEnabled = false;
                        state.wallRunActive = true;
                    }
                }
                else
                {
                    Tween t = tweenManager.GetNextTween();

                    if (t != null && t.tweenName == "wallJump" && t.laneNumber == currentLane)
                    {
                        if (Debug.isDebugBuild) { Debug.Log("Wallrun - starting first wall run"); }
                        if (tweenManager.tweening)
                        {
                            tweenManager.StopTween(false); 
                        }

                        SetAnimBool(HashIDs.jumping, true, true);
                        CancelInvoke("TurnOffJumpAnimFlag");
                        swipeSuspended = true;
                        state.dodgeDownEnabled = false;
                        state.wallRunActive = true;
                    }
                }

                if (Debug.isDebugBuild) { Debug.Log("Wallrun - adjust capsule and check if wallJump tween"); }
                controller.height = controllerHeight * 0.75f;
                state.standingUp = false;

                if (!tweenManager.IsTweenReady("wallJump"))
                {
                    if (Debug.isDebugBuild) { Debug.Log("Wallrun - Deactivating WallRun and then jumping");}
                    tweenManager.StopTween("wallRun");
                    state.jump = true;
                }

                MasterAudio.PlaySound3DFollowTransformAndForget("player_jump", transform);
            }
            else if (state.jumpFancyActive && !powerUpper.IsPowerActive(ItemType.Leap))
            {
                SetAnimBool(HashIDs.jumpFancy, true, true);
                state.jump = true;
                state.jumpFancyActive = false;

                MasterAudio.PlaySound3DFollowTransformAndForget("player_jump", transform);
            }
            else
            {
                if(state.quickVaultEnabled && !state.syncMoveActive &&
                    rayCast.collided && rayCast.hitInfo.distance < speed / 4.0f && !powerUpper.IsPowerActive(ItemType.Leap))
                {
                    Collider col = rayCast.hitInfo.collider;
                    Obstacle obstacle = col.transform.GetComponentInParent<Obstacle>();

                    if(col.CompareTag("DeathCollider") && obstacle != null && obstacle.dimensions.y == 1.0f)
                    {
                        SetAnimBool(HashIDs.quickVault, true);
                        jumpMultiplier = 0.5f;
                        animator.speed = speed / 10.0f;

                        if (controller.radius > 0.3f)
                        {
                            controller.radius = 0.3f;
                        }

                        if (controller.height > 0.6f)
                        {
                            controller.height = 0.6f;
                        }

                        controller.center = new Vector3(controllerCenter.x, 2.0f, controllerCenter.z);

                        StartCoroutine(GrantScorePoints(100, "Awesome!\n"));
                        gameState.playStats.quickEvades++;

                        state.jump = true;
                    }
                }
                
                if(!state.jump)
                {
                    controller.height = controllerHeight * 0.75f;
                    controller.center = new Vector3(controllerCenter.x, 1.2f, controllerCenter.z);

                    if (state.doubleJumpEnabled && state.doubleJumping)
                    {
                        //enable animation even if player is already in 1st phase of jump
                        //(By preventing CancelInvoke("TurnOffJumpAnimFlag") and forcing the animation to start with "Base.navJump")
                        CancelInvoke("TurnOffJumpAnimFlag");
                        secondsInAir = 0;
                        SetAnimFloat(HashIDs.jumpType, 1f, true);
                        animator.Play(HashIDs.navJump, 0, 0f);
                    }

                    SetAnimBool(HashIDs.jumping, true);
                    state.jump = true;
                }

                state.standingUp = false;
            }
        }

        Invoke("TurnOffJumpAnimFlag", 0.4f);

        if(tweenManager.IsTweenReady())
        {
            state.jump = false;
            tweenManager.StartTween(0);
            MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 0.4f, UnityEngine.Random.Range(1f, 1.3f), 0.0f, "whip3" );
        }

        if (state.jump)
        {
            MasterAudio.PlaySound3DAtTransformAndForget("whip", transform, 0.4f, UnityEngine.Random.Range(1f, 1.3f), 0.0f, "whip3" );
            if(OnJump != null)
            {
                OnJump();
            }
        }
    }

    void TurnOffJumpAnimFlag()
    {
        SetAnimBool(HashIDs.jumping, false);
        SetAnimBool(HashIDs.jumpingBig, false, true);
    }

    private void ScaleTime()
    {
        if(Input.GetKeyDown(KeyCode.Comma))
        {
            if(Time.timeScale >= 0.1f)
            {
                Time.timeScale -= 0.1f;
            }
        }
        else if(Input.GetKeyDown(KeyCode.Period))
        {
            Time.timeScale += 0.1f;
        }
        else if(Input.GetKeyDown(KeyCode.Slash))
        {
            Time.timeScale = 1;
        }

        Time.fixedDeltaTime =  0.02f * Time.timeScale;
    }

    public string GetMoveDirection()
    {
        if(moveDirection == Vector3.forward)
        {
            return "z";
        }
        else if(moveDirection == -Vector3.forward)
        {
            return "-z";
        }
        else if(moveDirection == Vector3.right)
        {
            return "x";
        }
        else if(moveDirection == -Vector3.right)
        {
            return "-x";
        }

        return string.Empty;
    }

    private void SetAnimState()
    {
        if(controller.isGrounded)
        {
            if(!wasGroundedLastFrame)
            {
                if(directionVector.y < terminalVelocity*0.25f)
                {
                    ShakeCamera(0.8f, 0.5f);
                }
                else
                {
                    ShakeCamera(1.2f, 0.5f);
                }

                if(animator.GetBool(HashIDs.isFalling) || animator.GetBool(HashIDs.jumpingBig) || animator.GetBool(HashIDs.vault)
                   || animator.GetBool(HashIDs.quickVault) || animator.GetBool(HashIDs.quickerVault))
                {
                    fxHandler.PlayFX(2, true, new Vector3(0, 0, 0.7f), Vector3.zero, transform);
                    animator.speed = 1;

                    if (!state.syncMoveActive)
                    {
                        jumpMultiplier = 1.0f;
                    }
                }

                if (animator.GetBool(HashIDs.isFalling))
                {
                    EnableWeapon(Vector3.zero, 0.0f, WeaponType.Feet, 0.5f);
                }
                else
                {
                    Invoke("DisableWeapon", 0.5f);
                }

                state.inAir = false;
                state.doubleJumping = false;
				state.syncMoveJustEnded = false;
                SetAnimBool(HashIDs.isGrounded, true);
                SetAnimBool(HashIDs.isFalling, false);
                SetAnimBool(HashIDs.jumping, false);
                SetAnimBool(HashIDs.jumpingBig, false, true);
                SetAnimBool(HashIDs.jumpOffWall, false, true);
                SetAnimBool(HashIDs.jumpFancy, false, true);
                SetAnimBool(HashIDs.vault, false, true);                
                SetAnimBool(HashIDs.roll, false, true);
                SetAnimBool(HashIDs.wallRunLeft, false, true);
                SetAnimBool(HashIDs.quickVault, false, true);
                SetAnimBool(HashIDs.quickerVault, false, true);
                                
                if(checkForObstaclesBelow || shouldDodgeWhenGrounded || lastInAirVelocity.y < -25)
                {
                    if (!powerUpper.IsPowerActive(ItemType.Speed))
                    {
                        MasterAudio.PlaySound3DFollowTransformAndForget("player_land", transform);
                    }
                    
                    checkForObstaclesBelow = false;
                    rayCast.directionOffset = Vector3.zero; 
                }

                state.dropEnabled = false;

                wasGroundedLastFrame = true;

                if (!shouldDodgeWhenGrounded && !shouldJumpWhenGrounded)
                {
                    StandUp();
                }

                if(OnLand != null)
                {
                    OnLand();
                }
            }

            if(shouldDodgeWhenGrounded && state.dodgeDownEnabled)
            {
                DodgeDown(); 
            }
            else
            {
                shouldDodgeWhenGrounded = false;
            }

            if(shouldJumpWhenGrounded)
            {
                Jump();
            }
        }
        else
        {
            if(wasGroundedLastFrame)
            {
                state.inAir = true;
                timeSinceLastStarPullCheck = pullStarsCheckInterval; //Force star pull check next fixed update
                SetAnimBool(HashIDs.isGrounded, false);
                
                state.dropEnabled = true;

                wasGroundedLastFrame = false;
                fxHandler.StopFX(2);
            }
            
            lastInAirVelocity = controller.velocity;

            if (lastInAirVelocity.y < 0 && !tweenManager.tweening)
            {
                if (!animator.GetBool(HashIDs.isFalling))
                {
                    state.jumping = false;
                    SetAnimBool(HashIDs.isFalling, true);
                    SetAnimBool(HashIDs.jumping, false);
                    SetAnimBool(HashIDs.jumpingBig, false, true);
                    SetAnimBool(HashIDs.jumpFancy, false, true);
                    SetAnimBool(HashIDs.wallRunLeft, false, true);
                    SetAnimBool(HashIDs.wallRunRight, false, true);

                    if(powerUpper.IsPowerActive(ItemType.Leap))
                    {                        
                        rayCast.directionOffset = GetDirectionRayCastOffset();
                        checkForObstaclesBelow = true;
                    }
                    
                }
                else if(checkForObstaclesBelow && !state.laneChangeActive)
                {
                    if(rayCast.collided && rayCast.hitInfo.distance < 8f && gameState.tutorial != null)    
                    {
                        Obstacle obs = rayCast.hitInfo.collider.GetComponentInParent<Obstacle>();
                        rayCast.directionOffset = Vector3.zero;
                        checkForObstaclesBelow = false;

                        if(obs != null && obs.breakableObstacle == null && obs.dimensions.x == 1.0f)
                        {                         
                            if(currentLane == -1)
                            {
                                if(!rayCast.CastRay(transform.right*laneWidth))
                                {
                                    PlayTutorial(TutorialType.SwipeRight, 4, 0.1f, false);
                                }
                                OnLand += OnLandStopTutorial;
                                tapSuspended = true;
                            }
                            else if(currentLane == 1)
                            {
                                if(!rayCast.CastRay(-transform.right*laneWidth))
                                {
                                    PlayTutorial(TutorialType.SwipeLeft, 4, 0.1f, false);
                                }
                                OnLand += OnLandStopTutorial;
                                tapSuspended = true;
                            }
                            else
                            {
                                if(rayCast.CastRay(transform.right*laneWidth))
                                {
                                    PlayTutorial(TutorialType.SwipeLeft, 4, 0.1f, false);
                                }
                                else
                                {
                                    PlayTutorial(TutorialType.SwipeRight, 4, 0.1f, false);
                                }
                                OnLand += OnLandStopTutorial;
                                tapSuspended = true;
                            }
                            
                        }
                    }
                    else
                    {
                        rayCast.directionOffset = GetDirectionRayCastOffset();
                    }
                }

                if(!state.standingUp)
              		StandUp();
            }
        }
    }

    private Vector3 GetDirectionRayCastOffset()
    {
        return (((directionVector / velocity) - transform.forward) * 0.4f);
    }

    void OnLandStopTutorial()
    {
        OnLand -= OnLandStopTutorial;
        tapSuspended = false;
        gameState.tutorial.Stop();
    }

    public Tutorial PlayTutorial(TutorialType tutorialType, float duration = 4f, float timeScale = 0.1f, bool mustBeGrounded = false, bool displayMessage = false)
    {
        Tutorial tut = new Tutorial();
        tut.type = tutorialType;
        tut.duration = duration;
        tut.timeScale = timeScale;
        tut.mustBeGrounded = mustBeGrounded;
        tut.displayMessage = displayMessage;

        gameState.tutorial.Play(tut);

        return tut;
    }

    public void OnSwipeUp()
    {
        if(gameState.tutorial != null && gameState.tutorial.isActiveAndEnabled && gameState.tutorial.playing)
        {
            gameState.tutorial.SetPlayerInput(TutorialType.SwipeUp);
        }

        if(state.dead || swipeSuspended || swipeUpSuspended)
        {
            return;
        }

        gameState.playStats.swipeUp++;

        if(state.jumpEnabled)
        {
            if(state.running || state.runningInPlace)
            {
                if((state.wallRunActive && tweenManager.tweening) || ((!state.jump && !state.jumping && state.inAir && secondsInAir < 0.1f) || controller.isGrounded))
                {
                    Jump();
                }
                else if (state.inAirMovesEnabled && powerUpper.IsPowerActive(ItemType.Leap))
                {
                    PerformInAirMoves();
                }
                else
                {
                    if(state.syncMoveActive)
                    {
                        EndSyncMove();
                    }
                    else
                    {
                        if (state.doubleJumpEnabled && !state.doubleJumping && !tweenManager.tweening
                            && !powerUpper.IsPowerActive(ItemType.Speed))
                        {
                            state.doubleJumping = true;
                            Jump();
                        }
                        else
                        {                            
                            JumpWhenGrounded(0.15f);
                        }
                    }
                }
            }
        }
    }

    public void OnSwipeDown(Notification notification = null)
    {
        if(gameState.tutorial != null && gameState.tutorial.isActiveAndEnabled && gameState.tutorial.playing)
        {
            gameState.tutorial.SetPlayerInput(TutorialType.SwipeDown);
        }

        if(state.dead || swipeSuspended || swipeDownSuspended)
        {
            return;
        }

        gameState.playStats.swipeDown++;

        if(state.running || state.runningInPlace)
        {
            if(rayCast.collided && notification != null && notification.data.Count > 0 && rayCast.hitInfo.distance < speed/2.5f
               && !powerUpper.IsPowerActive(ItemType.Speed, ItemType.Shield) && warpController == null)
            {
                Collider col = rayCast.hitInfo.collider;
                Obstacle bObs = col.GetComponent<Obstacle>();

                if(col.CompareTag("DeathCollider") && bObs != null && bObs.dimensions.x == 1 && bObs.breakableObstacle == null)
                {
                    GameInputHandler.FlickDirection d = (GameInputHandler.FlickDirection) notification.data["swipes"];

                    if((d & GameInputHandler.FlickDirection.Left) != 0 && currentLane > -1)
                    {
                        if(Debug.isDebugBuild) { Debug.Log("Changing swipe to LEFT"); }
                        OnSwipeLeft();
                        return;
                    }
                    else if((d & GameInputHandler.FlickDirection.Right) != 0 && currentLane < 1)
                    {
                        if(Debug.isDebugBuild) { Debug.Log("Changing swipe to RIGHT"); }
                        OnSwipeRight();
                        return;
                    }
                }
            }

            if (state.dodgeDownEnabled)
            {
                shouldDodgeWhenGrounded = true;
            }
        }
    }

    public void OnSwipeLeft(Notification notification = null)
    {
        if(gameState.tutorial != null && gameState.tutorial.isActiveAndEnabled && gameState.tutorial.playing)
        {
            gameState.tutorial.SetPlayerInput(TutorialType.SwipeLeft);
        }

        if(state.dead || swipeSuspended || swipeLeftSuspended)
        {
            return;
        }

        if(gameState.mirrorControls && !mirroringControl)
        {
            mirroringControl = true;
            OnSwipeRight();
            return;
        }
        else
        {
            mirroringControl = false;
        }

        gameState.playStats.swipeLeft++;

        if (state.running || state.runningInPlace)
        {
            if (turnLeft)
            {
                PrepForTurn();

            }
            else if (state.wallRunActive)
            {
                Tween t = tweenManager.GetNextTween();
                
                if (state.jumpEnabled && t != null && t.laneNumber == -1
                    && ((tweenManager.tweening && currentLane != -1) || controller.isGrounded))
                {
                    if (Debug.isDebugBuild) { Debug.Log("Jump to next wall"); }
					
                    ChangeLaneToLeft();
                    Jump();
                }
                else if (state.laneChangeEnabled && currentLane != -1)
                {
                    if (Debug.isDebugBuild) { Debug.Log("Change Lane from WallRun"); }
                    if (!tweenManager.tweening || !tweenManager.IsTweenReady() || controller.isGrounded)
                    {
                        ChangeLaneToLeft();
                    }
                }
            }
            else if (state.laneChangeEnabled)
            {
                ChangeLaneToLeft();
            }
        }
    }
    
   
    public void OnSwipeRight(Notification notification = null)
    {
        if(gameState.tutorial != null && gameState.tutorial.isActiveAndEnabled && gameState.tutorial.playing)
        {
            gameState.tutorial.SetPlayerInput(TutorialType.SwipeRight);
        }

        if(state.dead || swipeSuspended || swipeRightSuspended)
        {
            return;
        }

        if(gameState.mirrorControls && !mirroringControl)
        {
            mirroringControl = true;
            OnSwipeLeft();
            return;
        }
        else
        {
            mirroringControl = false;
        }

        gameState.playStats.swipeRight++;

        if (state.running || state.runningInPlace)
        {
            if (turnRight)
            {
                PrepForTurn();
            }
            else if (state.wallRunActive)
            {
                Tween t = tweenManager.GetNextTween();

                if(state.jumpEnabled && t != null && t.laneNumber == 1 
                    && ((tweenManager.tweening && currentLane != 1) || controller.isGrounded))
                {
                    if (Debug.isDebugBuild) { Debug.Log("Jump to next wall"); }
                    ChangeLaneToRight();
                    Jump();
                }
                else if (state.laneChangeEnabled && currentLane != 1)
                {
                    if (Debug.isDebugBuild) { Debug.Log("Change Lane from WallRun"); }
                    if (!tweenManager.tweening || !tweenManager.IsTweenReady())
                    {
                        ChangeLaneToRight();
                    }
                }

            }
            else if (state.laneChangeEnabled)
            {
                ChangeLaneToRight();
            }   
        }
    }

    public void OnTap(Notification notification = null)
    {
        if(gameState.tutorial != null && gameState.tutorial.isActiveAndEnabled && gameState.tutorial.playing)
        {
            gameState.tutorial.SetPlayerInput(TutorialType.Tap, notification.data);
        }

        if (state.dead || tapSuspended)
        {
            return;
        }

        if(Time.deltaTime/desiredFrameTime >= 1.5f)
        {
            if(rayCast.enabled && rayCast.collided && rayCast.hitInfo.distance < speed*0.3f)
            {
                Obstacle obstacle = rayCast.hitInfo.collider.GetComponent<Obstacle>();

                if(obstacle != null)
                {
                    if((obstacle.escapeRoute & ObstacleEscape.Above) != 0)
                    {
                        OnSwipeUp();
                        return;
                    }
                    else if((obstacle.escapeRoute & ObstacleEscape.Below) != 0)
                    {
                        OnSwipeDown();
                        return;
                    }
                    else if((obstacle.escapeRoute & ObstacleEscape.Right) != 0 && currentLane < 1)
                    {
                        OnSwipeRight();
                        return;
                    }
                    else if((obstacle.escapeRoute & ObstacleEscape.Left) != 0 && currentLane > -1)
                    {
                        OnSwipeLeft();
                        return;
                    }
                }
            }
        }

        if (state.shootingEnabled)
        {
            shooter.Shoot(HashIDs.shootStar);
        }

    }

    public void SuspendShooting(float period = 0.1f)
    {
        if (state.shootingEnabled)
        {
            state.shootingEnabled = false;
            Invoke("EnableShooting", period);
        }
    }

    public void EnableShooting()
    {
        state.shootingEnabled = true;
    }

    public void StopRunning()
    {
        SetAnimBool(HashIDs.running, false);
        animator.applyRootMotion = true;
        state.running = false;
    }

    public void ActivateStartMenu()
    {        
        NotificationCenter.DefaultCenter.PostNotification(this, "OnLevelStart");
    }

    public void PlayerLanded()
    {
        cameraShake.Shake(0.3f, 0.1f);
    }

    public void StartRunning()
    {
        if(state.runEnabled)
        {
            animator.applyRootMotion = false;

            SetAnimBool(HashIDs.spawn, false);
            SetAnimBool(HashIDs.running, true);

            state.running = true;

            if(state.invulnerable)
            {
                Invoke("DisableInvulnerability", 1.0f);
            }

            //Activate run camera
            cameraController.RunCam();
            NotificationCenter.DefaultCenter.PostNotification(this, "OnStartRunning");
        }
    }

    private void OnPlayerDead()
    {
        if(!state.dead)
        {
            swipeSuspended = false;

            Dictionary<string, string> failParams = new Dictionary<string, string>();
            failParams.Add("Level", gameState.activeLevel.ToString());
            failParams.Add("Time Played", gameState.GetGameElapsedTime().ToString());
            failParams.Add("Module Index", (levelBuilder.modulesLoaded - levelBuilder.modulesOnScreen + currentModuleIndex).ToString());
            failParams.Add("Module Name", levelBuilder.activeModules[currentModuleIndex].name);
            failParams.Add("Cause", (causeOfFail == null) ? "Fell Down" : causeOfFail);
            failParams.Add("Speed", speed.ToString());
            failParams.Add("Sync Move Active", state.syncMoveActive.ToString());
            failParams.Add("Tweening", tweenManager.tweening.ToString());

            #if __NERD_FLURRY_PRESENT__
            NerdFlurry.Instance.LogEvent("Player_Failed" , failParams);
            #endif

            EndWallRun();
            StopAllCoroutines();
            tweenManager.StopTween(true);
            state.vaultActive = false;
            state.rollActive = false;
            state.running = false;
            state.runningInPlace = false;
            state.dead = true;
            EndSyncMove(false);
            SetAnimTrigger(HashIDs.fail, true);
            SetAnimBool(HashIDs.running, false);
            
            StandUp();
            directionVector = Vector3.zero;
            powerUpper.DeactivateAll();
            gameState.playStats.fails++;

            if(causeOfFail != null && causeOfFail.Contains("laser"))
            {
                gameState.playStats.failByLaser++;
            }

            fxHandler.StopAllFX();
            collidingWithSpeedGround = false;
            ShakeCamera(1.5f, 0.3f);
        }
    }

    public void PlayerDead(String cause = null, float deathAnimVariation = 0f)
    {
        causeOfFail = cause;

        //Correct death animation variations should work only when character died jumping down
        if(deathAnimVariation == 1)
        {
            animator.applyRootMotion = true;
        }
        else
        {
            animator.applyRootMotion = false;
        }

        SetAnimFloat(HashIDs.variation, deathAnimVariation);
        
        if(Debug.isDebugBuild) { Debug.Log("PLAYER DEAD"); }

        NotificationCenter.DefaultCenter.PostNotification(this, "OnPlayerDead");
    }

    public void Initialize(bool startFromBegining = false)
    {
        Initialize(startFromBegining, Vector3.forward * 2f, Vector3.forward);
    }

    public void Initialize(bool startFromBegining, Vector3 location, Vector3 direction)
    {
        if(Debug.isDebugBuild) { Debug.Log("<b>Initializing Character</b>"); }
        OnJumpStart = null;
        OnJump = null;
        OnChangeLane = null;
        OnChangeLaneComplete = null;
        OnLand = null;
        OnDrop = null;
        OnDodgeDown = null;

        OnLand += () => {
            powerUpper.Deactivate(ItemType.Leap, 0f);
        };

        RaycastHit standingPointHit;

        if(Physics.Raycast(location + new Vector3(0, 15, 0), -Vector3.up, out standingPointHit, 30, 256))
        {
            location = standingPointHit.point;
        }

        groundPlane = location.y;

        StandUp();
        transform.position = location;
        transform.LookAt(location + 2*direction);
        moveDirection = direction;
        directionVector = Vector3.zero;
        finalMoveVector = Vector3.zero;
        velocity = 0;
        secondsInAir = 0;
        turnRight = false;
        turnLeft = false;
        readyToTurn = false;
        turnAt = Vector3.zero;
        turnPivot = Vector3.zero;
        wasGroundedLastFrame = true;
        state.CopyValues(origState);
        turnPivot = location;
        tweenManager.Clear();
        currentLane = 0;
        currentOffset = 0;
        DisableWeapon();

        EnableInvulnerability(); //Give player a short invulnerable state after each revive or level start

        speedMultiplier = 1.0f; //in case character died executing 'speed' power
        jumpMultiplier = 1.0f;

        SetAnimTrigger(HashIDs.reset, true);
        SetAnimBool(HashIDs.dodgeDown, false);
        SetAnimBool(HashIDs.hanging, false, true);
        SetAnimBool(HashIDs.isFalling, false);
        SetAnimBool(HashIDs.jumping, false);
        SetAnimBool(HashIDs.jumpingBig, false);
        SetAnimBool(HashIDs.running, false, true);
        SetAnimBool(HashIDs.turnLeft, false);
        SetAnimBool(HashIDs.turnRight, false);
        SetAnimBool(HashIDs.vault, false, true);
        SetAnimBool(HashIDs.wallRunLeft, false, true);
        SetAnimBool(HashIDs.wallRunRight, false, true);
        SetAnimBool(HashIDs.isGrounded, true);
        SetAnimBool(HashIDs.running, false);
        SetAnimBool(HashIDs.transLeft, false);
        SetAnimBool(HashIDs.transRight, false);
        SetAnimBool(HashIDs.spinLeft, false, true);
        SetAnimBool(HashIDs.spinRight, false, true);
        SetAnimBool(HashIDs.hitSpike, false, true);
        SetAnimBool(HashIDs.quickVault, false, true);
        SetAnimBool(HashIDs.quickerVault, false, true);
        SetAnimBool(HashIDs.hover, false, true);
        SetAnimBool(HashIDs.jumpFancy, false, true);
        SetAnimBool(HashIDs.struggle, false, true);
        SetAnimBool(HashIDs.stomp, false, true);
        SetAnimFloat(HashIDs.lookback, 0, true);

        animator.SetBool("struggleWind", false);
        
        if(state.runEnabled)
        {
            animator.ResetTrigger(HashIDs.exitSyncMove);
            animator.ResetTrigger(HashIDs.breakThrough);
        }

        swipeSuspended = false;
        swipeUpSuspended = false;
        swipeDownSuspended = false;
        swipeLeftSuspended = false;
        swipeRightSuspended = false;
        tapSuspended = false;
        checkForObstaclesBelow = false;
        shouldDodgeWhenGrounded = false;
        shouldJumpWhenGrounded = false;
        lastInAirVelocity = Vector3.zero;

        cameraTarget.localPosition = cameraTargetOrigPos;

        cameraController.target = cameraTarget;
        cameraController.SpawnCam(location + cameraTarget.localPosition, state.runEnabled);

        controller.enabled = true;
        state.runEnabled = true;

        if(Debug.isDebugBuild) { Debug.Log("gameState.characterLevel: " + gameState.characterLevel); }

        if(gameState.characterLevel >= 5)
            state.syncMoveEnabled = true;

        if (gameState.characterLevel >= 6)
            state.shootingEnabled = true;

        if (gameState.characterLevel >= 8)
            powerUpper.GetPowerUp(ItemType.Speed).pullActive = true;

        if (gameState.characterLevel >= 9)
            state.stompEnabled = true;

        endOfModule = Vector3.zero;
        endOfModuleDirection = Vector3.forward;

        if(startFromBegining)
        {
            currentModuleIndex = 0;
            modulesCrossed = levelBuilder.startModuleIndex;
        }
        
        SetCurrentModule();
        StopAllCoroutines();
        StartCoroutine("CheckForEndOfModule");
        NotificationCenter.DefaultCenter.PostNotification(this, "OnPlayerInit");
        Invoke("PlaySpawnAnim", 0.5f);
    }

    private void PlaySpawnAnim()
    {
        SetAnimBool(HashIDs.spawn, true, true);
        MasterAudio.PlaySoundAndForget("BellTree", 0.5f);
        MasterAudio.PlaySound3DAtTransform("spawn", transform, 0.5f);
    }

    public void SetShadowActive(bool on = false)
    {
        if(shadow != null)
        {
            shadow.SetActive(on);
        }
    }

    public float GetDistanceCrossed()
    {
        if(state.running)
        {
            float valX = 0;
            float valZ = 0;

            if(tweenManager.tweening)
            {
                valX = Mathf.Abs(tweenManager.finalMoveVector.x);
                valZ = Mathf.Abs(tweenManager.finalMoveVector.z);
            }
            else
            {
                valX = Mathf.Abs(finalMoveVector.x);
                valZ = Mathf.Abs(finalMoveVector.z);
            }

            if(valZ < valX)
            {
                return valX;
            }

            return valZ;
        }
        else
        {
            return 0;
        }
    }

    public void StartWallRun(Lane lane, Transform[] targetPoints, bool triggerRightAway = false)
    {
        bool alreadyInLane = false;

        if (!state.syncMoveActive)
        {
            if (tweenManager.IsTweenReady("wallJump"))
            {
                tweenManager.Remove("wallJump");
                tweenManager.Remove("wallRun");
            }

            EaseType easeType = EaseType.Out;

            if (state.wallRunActive)
            {
                if (currentLane == (int)lane)
                {
                    alreadyInLane = true;
                }

                easeType = EaseType.Peak;
            }

            if (!alreadyInLane)
            {
                Tween wallJumpTween = tweenManager.GetNewTween();
                wallJumpTween.tweenName = "wallJump";
                wallJumpTween.tweenTarget = targetPoints[0];
                wallJumpTween.tweenEaseType = easeType;
                wallJumpTween.tweenEndTime = 0.8f;
                wallJumpTween.tweenStartTrigger = TweenTrigger.None;
                wallJumpTween.laneNumber = (int)lane;
                wallJumpTween.OnStart = OnJumpToWall;
                wallJumpTween.OnEnd = OnJumpToWallEnd;
                wallJumpTween.OnStart += () =>
                {
                    SetCurrentLane(wallJumpTween.laneNumber);
                    state.laneChangeActive = true;
                };

                tweenManager.Add(wallJumpTween, triggerRightAway);
            }

            tweenManager.Add("wallRun", targetPoints[1], EaseType.None, 0f, TweenTrigger.OnTweenEnded, DoWallRun, EndWallRun);

            state.wallRunActive = true;           
        }

        if (!triggerRightAway && state.laneChangeActive && currentLane == (int)lane)
        {
            JumpWhenGrounded();
        }
    }

    public void OnJumpToWall()
    {
        EnableInvulnerability();
        state.jump = false;
        state.jumping = false;
        cameraController.SetHeight(1f);
        cameraController.SetDistance(3f, 1f);
    }

    public void OnJumpToWallEnd()
    {
        TurnOffJumpAnimFlag();
    }

    public void DoWallRun()
    {
        if(Debug.isDebugBuild) { Debug.Log("Starting WallRun"); }
        state.wallRunActive = true;
        cameraController.SetHeight(1f);
        cameraController.SetDistance(3f, 1f);

        swipeSuspended = false;
        state.dodgeDownEnabled = true;

        if (currentLane == -1)
        {
            animator.SetBool(HashIDs.wallRunLeft, true);
        }
        else if (currentLane == 1)
        {
            animator.SetBool(HashIDs.wallRunRight, true);
        }

        animator.SetBool(HashIDs.jumping, false);
        animator.SetBool(HashIDs.jumpingBig, false);
        animator.SetBool(HashIDs.isFalling, false);
        DisableInvulnerability();
        directionVector.y = -speed;
        finalMoveVector = Vector3.zero;
        secondsInAir = 0;
    }

    public void EndWallRun()
    {
        swipeSuspended = false;

        if (state.wallRunActive)
        {
            SetAnimBool(HashIDs.wallRunLeft, false);
            SetAnimBool(HashIDs.wallRunRight, false);
            state.wallRunActive = false;
            cameraController.ResetDistance(1.0f);
            cameraController.ResetHeight();
            state.dodgeDownEnabled = true;
        }
    }

    public void ShakeCamera(float shakeAmount = 0, float decay = 0)
    {
        if (cameraShake != null)
        {
            cameraShake.Shake(shakeAmount, decay);
        }
    }

    private IEnumerator CheckForEndOfModule()
    {
        float delay = 0;
        while (!state.dead)
        {
            delay = 2f / speed;

            if (state.running)
            {
                bool moduleCrossed = false;

                if (Mathf.Abs(endOfModuleDirection.z) > Mathf.Abs(endOfModuleDirection.x))
                {
                    //along z axis
                    if (endOfModuleDirection.z * (endOfModule.z - transform.position.z) <= 0)
                    {
                        moduleCrossed = true;
                    }
                }
                else
                {
                    //along x axis
                    if (endOfModuleDirection.x * (endOfModule.x - transform.position.x) <= 0)
                    {
                        moduleCrossed = true;
                    }
                }

                if (moduleCrossed)
                {
                    if (!levelBuilder.doneLoading)
                    {
                        levelBuilder.MoveToNextModule(delay); 
                    }

                    currentModuleIndex++;
                    modulesCrossed++;
                    SetCurrentModule();

                    if (currentModuleIndex >= levelBuilder.modulesOnScreen)
                    {
                        for (int i = 0; i < currentModuleIndex - (levelBuilder.modulesOnScreen - 1); i++ )
                        {
                            levelBuilder.UnloadFirstModule();
                        }
                    }

                    if(OnModuleCrossed != null)
                    {
                        OnModuleCrossed();
                    }
                }
            }

            yield return Yielders.Get(delay); 
        }
    }

    public void SetCurrentModule()
    {
        currentModule = levelBuilder.activeModules[currentModuleIndex].GetComponent<LevelModule>();

        if (currentModule.hook != null)
        {
            endOfModule = currentModule.hook.position;
            endOfModuleDirection = currentModule.hook.forward;
        }
        else
        {
            if(Debug.isDebugBuild)
            {
                Debug.LogWarning(currentModule.name + " does not have a hook. Stopping CheckForEndOfModule.");
            }

            StopCoroutine("CheckForEndOfModule");
        }
    }

    void FirstModuleUnloaded()
    {
        currentModuleIndex--;

        if (currentModuleIndex < 0)
        {
            currentModuleIndex = 0;
        }
    }

    void PauseGame()
    {
        swipeSuspended = true;
    }

    void UnPauseGame()
    {
        swipeSuspended = false;
    }

    public void ResetCharacter()
    {
        transform.position = new Vector3(0, groundPlane + 15.0f, 2.0f);
        EndSyncMove(false);
        tweenManager.StopTween(true);
        powerUpper.DeactivateAll();

        if(state.strugglingWind)
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "DisableWind");
        }

        TutorialFinder tutFinder = GetComponent<TutorialFinder>();

        if(tutFinder != null)
        {
            tutFinder.enabled = true;
        }

        if(Singlet<LevelBuilder>.Instance.activeModules.Count == 0)
        {
            if(Debug.isDebugBuild) { Debug.Log("<b>Initialize OnModuleLoaded</b>"); }
            Singlet<LevelBuilder>.Instance.OnModuleLoaded += InitializeOnModuleLoaded;
        }
        else
        {
            if(Debug.isDebugBuild) { Debug.Log("<b>Initialize</b>"); }
            Initialize(true);
        }
    }

    void InitializeOnModuleLoaded(LevelModule module)
    {
        Singlet<LevelBuilder>.Instance.OnModuleLoaded -= InitializeOnModuleLoaded;
        Initialize(true);
    }

    void StartSyncMove()
    {
        if(state.dead || !state.syncMoveEnabled || state.syncMoveActive || otherCharacterSyncMove == null)
        {
            return;
        }

        if (powerUpper.IsPowerActive(ItemType.Speed))
        {
            return;
        }

        otherCharacterSyncMove.enabled = true;
        bool started = otherCharacterSyncMove.StartSyncMove(syncMoveAnimHashID);

        if(!started)
        {
            return;
        }

        if(Debug.isDebugBuild) { Debug.Log("Starting SyncMove"); }
        state.syncMoveActive = true;
        shouldDodgeWhenGrounded = false;
        StandUp();

        if(syncMoveAnimHashID == HashIDs.rideFlyer || syncMoveAnimHashID == HashIDs.enterFlierRide)
        {
            if(Debug.isDebugBuild) { Debug.Log("STARTING Sync Move"); }
            powerUpper.Deactivate(ItemType.Leap);
            powerUpper.Deactivate(ItemType.Stomp);

            speedMultiplier = 1.25f;
            gravityMultiplier = 0.3f;
            jumpMultiplier = flyerSyncJumpMultiplier;
            EnableWeapon(new Vector3(0, 1.0f, 0.4f), 1.25f, WeaponType.Flyer);
            state.barJumpEnabled = false;
            state.vaultEnabled = false;
            state.wallRunEnabled = false;
            state.quickVaultEnabled = false;

            fxHandler.PlayFX(1, false, new Vector3(0, 0, -0.5f), Vector3.zero, transform);
            fxHandler.PlayFX(2, false, new Vector3(0, 0, -0.3f), Vector3.zero, transform);

            if(syncMoveAnimHashID == HashIDs.enterFlierRide)
            {
                MakeInvulnerable(2f);
            }

            gameState.playStats.flyerRides++;

            if(OnSyncMoveStart != null)
            {
                OnSyncMoveStart(otherCharacterSyncMove);
            }
        }

        SetAnimFloat(HashIDs.variation, 0f);
        animator.ResetTrigger(HashIDs.exitSyncMove);
        animator.speed = 1f;
        animator.Play(syncMoveAnimHashID, 0, 0);
    }

    public void StartSyncMove(int syncAnimHash)
    {
        syncMoveAnimHashID = syncAnimHash;
        StartSyncMove();
    }

    public void StartSyncMove(SyncMove syncMoveOfOtherCharacter)
    {
        otherCharacterSyncMove = syncMoveOfOtherCharacter;
        syncMoveAnimHashID = syncMoveOfOtherCharacter.animToPlayHashID;
        StartSyncMove();
    }

    public void StartSyncMove(int syncAnimHash, SyncMove syncMoveOfOtherCharacter)
    {
        otherCharacterSyncMove = syncMoveOfOtherCharacter;
        syncMoveAnimHashID = syncAnimHash;
        StartSyncMove();
    }

    public void EndSyncMove(bool jump = true)
    {
        if (state.syncMoveActive)
        {
            state.syncMoveActive = false;
            if (syncMoveAnimHashID == HashIDs.rideFlyer || syncMoveAnimHashID == HashIDs.enterFlierRide)
            {
                if(Debug.isDebugBuild) { Debug.Log("ENDING Sync Move"); }
                if(!state.dead)
                {
                    animator.SetTrigger(HashIDs.exitSyncMove);
                }				
                speedMultiplier = 1.0f;
                jumpMultiplier = 1.0f;
                gravityMultiplier = 1.0f;
                state.barJumpEnabled = true;
                state.vaultEnabled = true;
                state.wallRunEnabled = true;

                if (jump && !state.dead && !powerUpper.IsPowerActive(ItemType.Leap, ItemType.Speed))
                {
                    state.syncMoveJustEnded = true;
                    tweenManager.OnTweenStart += OnTweenStartHandler;
                    secondsInAir = 0;
                    Jump();                    
                }

                state.quickVaultEnabled = true;
                DisableWeapon();

                fxHandler.StopFX(1);
                fxHandler.StopFX(2);
                syncMoveAnimHashID = 0;
            }

            if(!powerUpper.IsPowerActive(ItemType.Shield, ItemType.Speed) && !state.invulnerable)
            {
                powerUpper.ReEnableDisabledObjectsDelayed(1f);
            }
        }

        if(otherCharacterSyncMove != null)
        {
            otherCharacterSyncMove.EndSyncMove();
            otherCharacterSyncMove = null;
        }
    }

    public void HitReact()
    {
        if (state.invulnerable || powerUpper.IsPowerActive(ItemType.Shield, ItemType.Speed))
        {
            return;
        }

        animator.SetTrigger(HashIDs.hitSpike);
        MasterAudio.PlaySoundAndForget("drainMeter");
        MasterAudio.PlaySound3DFollowTransformAndForget("player_react", transform);
        NotificationCenter.DefaultCenter.PostNotification(this, "ResetStarStreak");
        ShakeCamera(1.0f, 0.2f);
    }

    public void PerformInAirMoves()
    {
        if(state.inAirMovesActive)
        {
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

            if(stateInfo.tagHash != HashIDs.inAirMoves || stateInfo.normalizedTime > 0.5f)
            {
                animator.SetFloat(HashIDs.inAirMoveType, 0.3333333f*UnityEngine.Random.Range(0, 4));

                if(state.inAirMovesActive)
                {
                    animator.Play(HashIDs.inAirMoves, 0, 0f);
                    gameState.playStats.inAirMoves++;
                    StartCoroutine(GrantScorePoints(50, "Awesome!\n"));
                }
            }
        }
    }

    public void EnableWeapon(Vector3 pos, float radius = 0, WeaponType theWeaponType = WeaponType.Feet, float duration = 0.0f)
    {
        if(weaponTrigger == null)
        {
            return;
        }

        if(weaponTrigger.isEnabled && weaponTrigger.weaponType == WeaponType.Flyer)
        {
            return;
        }

        CancelInvoke("DisableWeapon");

        if(radius > 0)
        {
            weaponTrigger.Move(pos, radius);
        }
        else
        {
            weaponTrigger.Move(pos);
        }

        weaponTrigger.weaponType = theWeaponType;

        if(duration > 0)
        {
            Invoke("DisableWeapon", duration);
        }
    }

    public void DisableWeapon()
    {
        if(weaponTrigger != null && !state.dodgeDownActive && !state.syncMoveActive)
        {
            weaponTrigger.weaponType = WeaponType.None;
            weaponTrigger.Disable();
        }
    }

    private IEnumerator AimWeaponFX()
    {
        while(true)
        {
            fxHandler.fxList[6].fx.TransformDirection(finalMoveVector);
            yield return null;
        }
    }

    public void MakeInvulnerable(float time, float delay = 0)
    {
        CancelInvoke("DisableInvulnerability");

        if (delay > 0)
        {
            Invoke("EnableInvulnerability", delay);
            Invoke("DisableInvulnerability", delay + time);
        }
        else
        {
            EnableInvulnerability();
            Invoke("DisableInvulnerability", time);
        }
    }

    public void EnableInvulnerability()
    {
        state.invulnerable = true;
    }

    public void DisableInvulnerability(float delay)
    {
        CancelInvoke("DisableInvulnerability");
        Invoke("DisableInvulnerability", delay);
    }

    public void DisableInvulnerability()
    {
        if(!state.invulnerable)
            return;
        
        if(collidingWithDeathCollider)
        {
            disableInvulnerabilityWhenSafe = true;
            return;
        }
        
        if(!state.syncMoveActive)
        {            
            powerUpper.ReEnableDisabledObjects();
        }

        state.invulnerable = false;
        disableInvulnerabilityWhenSafe = false;
    }

    public IEnumerator GrantScorePoints(int scorePoints = 0, string message = null)
    {
        yield return Yielders.Get(0.5f);

        if(state.dead)
        {
            yield break;
        }

        GameMessage displayPoints = Singlet<GameMessageManager>.Instance.GetAvailableMessage();

        if(!string.IsNullOrEmpty(message))
        {
            displayPoints.text = message + "+" + scorePoints;
        }
        else
        {
            displayPoints.text = "+" + scorePoints;
        }

        displayPoints.creationAt = GameMessageAnchor.Screen;
        displayPoints.anchorPoint = GameMessageAnchor.Screen;
        displayPoints.screenPosition = ScreenPosition.Middle;
        displayPoints.creationAtPoint = new Vector3(0, 0.1f, 0);
        displayPoints.duration = 1f;
        displayPoints.textColor = new Color(0.38f, 0.95f, 1f);
        displayPoints.textCharacterSize = 0.04f;
        displayPoints.moveOffset = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 1f, 0);
        Singlet<GameMessageManager>.Instance.DisplayMessage(displayPoints);

        gameState.AddScore(scorePoints);
    }

    protected virtual void PullPickupItems(float radius)
    {
        int count = Physics.OverlapSphereNonAlloc(transform.position, radius, hitColliders, 5120);

        for(int i = 0; i < count; i++)
        {
            MoveToCharacter move = hitColliders[i].GetComponent<MoveToCharacter>();

            if(move != null)
            {
                //MoveToCharacter doesn't need a reference to who moses it
                //since it always moves to the same character (the player).
                //Unless for some reason there's no player in the game
                //(for example in a survey level) in which case character
                //is still set to null

                move.character = transform;

                if(!move.enabled)
                {
                    move.enabled = true;
                }

                hitColliders[i].gameObject.layer = 0; //Change to Default so it's picked only once and doesn't hit the ground

                //For some reason if I had drop speed set to 0 (by mistake) for collectable coins
                //they started "shaking" for lack of a better term and wouldn't actually move until
                //starting to drop after a few seconds. Turning physics off (kind of the way it 
                //should be anyway) solved the problem.

                Rigidbody r = hitColliders[i].GetComponent<Rigidbody>();

                if(r != null)
                {
                    r.useGravity = false;
                    r.isKinematic = true;
                }
            }
        }
    }

    //These methods ensure an animation is played on both players at the same time
    //during sync move. Used in case one of the animations can have more than one outcome
    //based on circumstances.

    public void SetAnimBool(int hashID, bool val, bool ignoreSync = false)
    {
        animator.SetBool(hashID, val);

        if(!ignoreSync && state.syncMoveActive)
        {
            otherCharacterSyncMove.animator.SetBool( hashID, val);
        }
    }

    public void SetAnimTrigger(int hashID, bool ignoreSync = false)
    {
        animator.SetTrigger(hashID);
        
        if(!ignoreSync && state.syncMoveActive)
        {
            otherCharacterSyncMove.animator.SetTrigger( hashID);
        }
    }

    public void SetAnimFloat(int hashID, float val, bool ignoreSync = false)
    {
        animator.SetFloat(hashID, val);

        if(!ignoreSync && state.syncMoveActive)
        {
            otherCharacterSyncMove.animator.SetFloat( hashID, val);
        }
    }

    public void SetAnimInt(int hashID, int val, bool ignoreSync = false)
    {
        animator.SetInteger(hashID, val);

        if(!ignoreSync && state.syncMoveActive)
        {
            otherCharacterSyncMove.animator.SetInteger( hashID, val);
        }
    }

    public void PlayBreakWindowAnim()
    {
        if(!powerUpper.IsSpeedActive())
        {
            SetAnimTrigger(HashIDs.breakThrough, true);
        }
    }

    public float GetDistance(Transform obj, bool exact = false)
    {
		return GetDistance(obj.position, exact) ;
    }
    
	public float GetDistance(Vector3 pos, bool exact = false)
    {
        if (exact)
        {
            return Vector3.Distance(pos, transform.position);
        }
        else
        {
            Vector3 diff = (pos - transform.position);
            return Mathf.Abs(diff.z) + Mathf.Abs(diff.x);
        }
    }

    public float GetDistanceTime(Transform obj, bool exact = false)
    {
        return GetDistance(obj.position, exact) / speed;
    }

    public float GetDistanceTime(Vector3 pos, bool exact = false)
    {
        return GetDistance(pos, exact) / speed;
    }

    public void ResetSpeedMultiplier()
    {
        speedMultiplier = 1;
    }

    public void SuspendTap(float duration = 0)
    {
        tapSuspended = true;

        if(duration > 0)
        {
            Invoke("UnsuspendTap", duration);
        }
    }

    public void UnsuspendTap()
    {
        tapSuspended = false;
    }

    void OnTweenStartHandler()
    {
        tweenManager.OnTweenStart -= OnTweenStartHandler;
        state.syncMoveJustEnded = false;
    }

    void AdjustJumpHeights(float ceilingHeight)
    {
        float prev = 1000f;
        float currDist = 0f;
        int level = 0;

        for(int i = 0; i < levelSetSettings.Length; i++)
        {
            currDist = levelSetSettings[i].maxCeilingHeight - ceilingHeight;

            if(currDist >= 0 && currDist < prev)
            {
                level = i;
                prev = currDist;
            }
        }

        flyerSyncJumpMultiplier = levelSetSettings[level].flyerJumpHeightMultiplier;

        if(state.syncMoveActive)
        {
            jumpMultiplier = flyerSyncJumpMultiplier;
        }

        ((PowerUpLeap)powerUpper.GetPowerUp(ItemType.Leap)).jumpHeight  = levelSetSettings[level].leapHeight;
    }

    public void PlayLookback(float side = 0)
    {
        if(side < -0.5f)
        {
            SetAnimBool(HashIDs.lookbackLeft, true);
        }
        else if(side > 0.5f)
        {
            SetAnimBool(HashIDs.lookbackRight, true);
        }
        else
        {
            SetAnimBool(HashIDs.lookbackLeft, false);
            SetAnimBool(HashIDs.lookbackRight, false);
        }
    }

    public void PlayLookback(Lane lookLane)
    {
        if(currentLane == 0)
        {
            if(lookLane == Lane.Center)
            {
                if(UnityEngine.Random.Range(0, 2) == 1)
                {
                    PlayLookback(1f);
                }
                else
                {
                    PlayLookback(-1f);
                }
            }
            else if(lookLane == Lane.Left)
            {
                PlayLookback(-1f);
            }
            else
            {
                PlayLookback(1f);
            }
        }
        else
        {
            PlayLookback(-currentLane);
        }
    }

    void OnDrawGizmos()
    {
        Vector3 pos = gameObject.transform.position + controller.center;
        Gizmos.color = Color.red;
        Gizmos.DrawRay(pos, rayCastLength * -Vector3.up);
    }
}
