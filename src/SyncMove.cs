/*
 * Makes an object copy the player's position and rotation while an animation plays. Afterwards it
 * restores its physics and either breaks or removes the object. StartSyncMove refuses when the
 * player is dead or when fewer than syncIntervals seconds of game time have passed since the last
 * finished move. Otherwise it saves the animator update mode and audio volume, disables the
 * collider, makes the rigidbody kinematic, detaches the obstacle and plays the animation from its
 * start. Update copies the player's pose each frame until EndSyncMove puts the saved values back.
 * A replay notification makes the next end take a shorter path.
 */
using UnityEngine;
using System;

public class SyncMove : MonoBehaviour
{
    public Animator animator;
    public AudioSource audioSource;

    public float audioVolume = 1f;
    /// <summary>
    /// Minimum game-time seconds between the end of one sync move and the start of the next,
    /// compared against lastSyncTime.
    /// </summary>
    public float syncIntervals = 1;

    public bool deactivateObjectWhenDone = true;
    public bool syncMoveActive = false;
    public string animToPlay;
    /// <summary>
    /// Computed once in Init from animToPlay; StartSyncMove takes its own name or hash and does not
    /// read this.
    /// </summary>
    public int animToPlayHashID { get; private set; }

    private Obstacle obstacle;
    protected new Rigidbody rigidbody;
    protected new Collider collider;
    protected new Transform transform;
    private int anim;
    private Transform playerTrans;
    private CharacterMotor player;
    private AnimatorUpdateMode animUpdateMode;
    private bool inited = false;
    private float originalVolume = 1f;
    /// <summary>
    /// Game time at which the last non-replay sync move ended; zero lets the next start pass once
    /// elapsed game time reaches syncIntervals.
    /// </summary>
    private float lastSyncTime;
    private bool replayScene = false;

    public Action OnStart;
    public Action OnEnd;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Guarded by inited, so it runs once whether reached from Awake or from StartSyncMove before
    /// Awake has run.
    /// </summary>
    void Init()
    {
        if (!inited)
        {
            transform = gameObject.transform;
            rigidbody = GetComponent<Rigidbody>();
            collider = GetComponent<Collider>();
            animator = GetComponent<Animator>();
            obstacle = GetComponent<Obstacle>();
            player = Singlet<GameState>.Instance.playerMotor;
            playerTrans = player.transform;

            animToPlayHashID = Animator.StringToHash(animToPlay);
            NotificationCenter.DefaultCenter.AddObserver(this, "OnReplayStart");

            inited = true;
        }
    }

    void Update()
    {
        if (syncMoveActive)
        {
            // Copies the world pose instead of parenting, so the object matches the player exactly
            // on every frame while active.
            transform.position = playerTrans.position;
            transform.rotation = playerTrans.rotation;
        }
    }

    void OnDisable()
    {
        // Cancels a pending Remove and zeroes the cooldown, so a re-enabled object can sync again
        // at once.
        CancelInvoke();
        lastSyncTime = 0;
    }

    public bool StartSyncMove(string animName)
    {
        return StartSyncMove(Animator.StringToHash(animName));
    }

    public bool StartSyncMove(int animHashID)
    {
        Init();

        // Example: with syncIntervals 1 and a move that ended at game time 10, a start at 10.5 is
        // refused because 11 > 10.5, and a start at 11 is accepted.
        if (player.state.dead || lastSyncTime + syncIntervals > Singlet<GameState>.Instance.GetGameElapsedTime())
        {
            return false;
        }

        Init();

        syncMoveActive = true;
        // Saved so EndSyncMove can restore the animator's own update mode.
        animUpdateMode = animator.updateMode;
        animator.updateMode = AnimatorUpdateMode.Normal;

        if (collider != null)
        {
            collider.enabled = false;
        }

        if (rigidbody != null)
        {
            rigidbody.isKinematic = true;
        }

        if (animator != null)
        {
            // Root motion is off so the animation cannot move the object away from the pose copied
            // in Update.
            animator.applyRootMotion = false;
            // Clears any exit trigger still set by an earlier EndSyncMove before the state
            // restarts at normalized time 0.
            animator.ResetTrigger(HashIDs.exitSyncMove);
            animator.speed = 1f;
            animator.Play(animHashID, 0, 0f);
        }

        obstacle.SetParent(null);
        obstacle.ClearOccupiedPoints();

        if (audioSource != null)
        {
            originalVolume = audioSource.volume;
            audioSource.volume = audioVolume;
        }

        if (OnStart != null)
        {
            OnStart();
        }

        // Reports syncMoveActive as it stands after OnStart has run.
        return syncMoveActive;
    }

    public void EndSyncMove()
    {
        if (syncMoveActive)
        {
            syncMoveActive = false;
            animator.updateMode = animUpdateMode;

            if (collider != null)
            {
                collider.enabled = true;
            }

            if (rigidbody != null)
            {
                rigidbody.isKinematic = false;
            }

            if (audioSource != null)
            {
                audioSource.volume = originalVolume;
            }

            // The replay branch restores root motion and disables the component. It skips the exit
            // trigger, reparenting, breaking, OnEnd and removal, and leaves the cooldown open.
            if (replayScene)
            {
                enabled = false;
                replayScene = false;
                lastSyncTime = 0;

                if (animator != null)
                {
                    animator.applyRootMotion = true;
                }
            }
            else
            {
                if (animator != null)
                {
                    animator.applyRootMotion = true;
                    animator.SetTrigger(HashIDs.exitSyncMove);
                }

                // Reparents only when the player's module index falls within the active module
                // list.
                if (Singlet<LevelBuilder>.Instance.activeModules.Count > player.currentModuleIndex)
                {
                    obstacle.SetParent(Singlet<LevelBuilder>.Instance.activeModules[player.currentModuleIndex].transform);
                }

                if (obstacle.breakableObstacle != null)
                {
                    obstacle.breakableObstacle.BreakObject();
                }

                if (OnEnd != null)
                {
                    OnEnd();
                }

                // Disabling runs OnDisable, which cancels invokes and zeroes lastSyncTime. The
                // cooldown time and the removal below must therefore be set after this line.
                enabled = false;

                lastSyncTime = Singlet<GameState>.Instance.GetGameElapsedTime();

                if (deactivateObjectWhenDone)
                {
                    // Removal waits one second.
                    Invoke("Remove", 1f);
                }
            }
        }
    }

    void Remove()
    {
        obstacle.obstacleManager.Remove(transform);
    }

    void OnReplayStart()
    {
        // Sends the next EndSyncMove down the replay branch and clears the cooldown.
        replayScene = true;
        lastSyncTime = 0;
    }
}
