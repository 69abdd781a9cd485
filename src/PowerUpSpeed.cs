/*
 * Star speed. Activate cancels a leap and ends wall runs, bar jumps, vaults and sync moves; it
 * sets the speed multiplier and hover animation, and on a fresh start also cancels magnet and
 * shield. Deactivate restores those moves, stops the sounds and camera shake, and starts
 * ResetSpeed, which ramps the multiplier back to 1 over the delay unless a leap is active. The
 * resettingSpeed flag marks that ramp: Deactivate ignores calls during it, and a new Activate
 * stops it and takes over. A trigger sphere emits a collision flash whenever a death collider is
 * hit.
 */
using UnityEngine;
using System.Collections;

public class PowerUpSpeed : PowerUp
{
    protected CharacterMotor playerMotor;

    public float speedMultiplier = 2f;

    public bool resettingSpeed;

    public Transform collisionFlash;
    public GameObject screenWindFX;

    public ParticleSystem endBurstFX;
    /// <summary>
    /// Emission module cached in Start and switched on only around the end burst.
    /// </summary>
    ParticleSystem.EmissionModule endBurstFXEM;

    SphereCollider theCollider;
    ParticleSystem collisionFlashPS;

    /// <summary>
    /// The running ResetSpeed, kept so a new Activate or Deactivate can stop it.
    /// </summary>
    IEnumerator coroutine;

    protected override void Start()
    {
        base.Start();
        playerMotor = powerUpper.GetComponent<CharacterMotor>();
        theCollider = GetComponent<SphereCollider>();
        theCollider.enabled = false;

        if (collisionFlash != null)
        {
            collisionFlash = (Transform)Instantiate(collisionFlash);
            collisionFlashPS = collisionFlash.GetComponent<ParticleSystem>();
        }

        if (screenWindFX != null)
        {
            screenWindFX.GetComponent<ScreenPlacement>().renderingCamera = Camera.main;
        }

        if (endBurstFX != null)
        {
            endBurstFXEM = endBurstFX.emission;
        }
    }

    public override void Activate(float duration, bool fromInventory = false)
    {
        // No effect for a dead player or during a mini game.
        if (playerMotor.state.dead || playerMotor.state.miniGameActive) return;

        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        if (powerUpper.IsPowerActive(ItemType.Leap))
        {
            powerUpper.Deactivate(ItemType.Leap);
        }

        playerMotor.tweenManager.StopTween(true);
        playerMotor.EndSyncMove(false);
        playerMotor.EndWallRun();

        playerMotor.state.wallRunEnabled = false;

        playerMotor.state.barJumpEnabled = false;
        playerMotor.state.barJumpActive = false;
        playerMotor.state.vaultEnabled = false;
        playerMotor.state.vaultActive = false;		

        // The magnet and shield shutoff, camera shake, turn prep and SpeedActive notice happen
        // only on a fresh start or when interrupting a reset, not when a running boost is
        // extended.
        if (!isActive || resettingSpeed)
        {
            if (resettingSpeed)
            {
                resettingSpeed = false;
                // Clears the pending bar hide, so the fade started by the earlier Deactivate
                // leaves the new bar shown.
                stoppingProgressBar = false;
            }
			
			// turn off magnet and shield
			if (powerUpper.IsPowerActive(ItemType.Magnet))
			{
				powerUpper.Deactivate(ItemType.Magnet);
			}

            if (powerUpper.IsPowerActive(ItemType.Shield))
            {
                powerUpper.Deactivate(ItemType.Shield);
            }

            // new speed start
            playerMotor.cameraShake.Shake(0.05f, 0f);

            if (playerMotor.turnLeft || playerMotor.turnRight)
            {
                playerMotor.PrepForTurn();
            }

            NotificationCenter.DefaultCenter.PostNotification(this, "SpeedActive");
        }

        playerMotor.animator.SetBool(HashIDs.hover, true);
        playerMotor.animator.speed = 1f;

        playerMotor.speedMultiplier = speedMultiplier;

        // Below character level 8 the boost does not pull pickups.
        if (Singlet<GameState>.Instance.characterLevel < 8)
        {
            pullActive = false;
        }

        base.Activate(duration, fromInventory);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Star Speed Now Active");
        }
        
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget("speedWind", transform);


        Singlet<GameState>.Instance.playStats.starSpeed++;

        theCollider.enabled = true;
    }

    IEnumerator ResetSpeed(float duration = 1f)
    {
        if (resettingSpeed) yield break;

        PowerUp leap = powerUpper.GetPowerUp(ItemType.Leap);

        if (endBurstFX != null)
        {
            endBurstFXEM.enabled = true;
            endBurstFX.Emit(100);   // bust effect
        }

        // While a leap is active, its multiplier is left in place and only the burst and notice
        // run.
        if (!leap.isActive)
        {
            resettingSpeed = true;
            if (duration > 0f)
            {
                // The per-frame step uses the first frame's deltaTime; for example multiplier 2,
                // delay 0.7 and 1/60 s frames give about 0.024 per frame, reaching 1 after about
                // 42 frames.
                float factor = (playerMotor.speedMultiplier - 1f) * (Time.deltaTime / duration);
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Reset speed in seconds: " + duration + " factor: " + factor);
                }
                while (playerMotor.speedMultiplier > 1f)
                {
                    playerMotor.speedMultiplier -= factor;
                    yield return null;
                }
            }

            // Snaps to exactly 1, since the last step can overshoot below it.
            playerMotor.speedMultiplier = 1f;
            resettingSpeed = false;
        }

        if (endBurstFX != null)
        {
            endBurstFXEM.enabled = false;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Star Speed Now InActive");
        }

        coroutine = null;
        NotificationCenter.DefaultCenter.PostNotification(this, "SpeedInactive");
    }

    public override void Deactivate(float delay = 0f)
    {
        // Ignored while a reset ramp runs, so a repeated call does not restart it.
        if (!initialized || !isActive || resettingSpeed) return;
        DarkTonic.MasterAudio.MasterAudio.StopAllSoundsOfTransform(transform);

        playerMotor.state.barJumpEnabled = true;
        playerMotor.state.wallRunEnabled = true;
        playerMotor.state.vaultEnabled = true;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Deactivating Hover Anim");
        }

        playerMotor.animator.SetBool(HashIDs.hover, false);

        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        // ResetSpeed runs up to its first yield right here, so it can set resettingSpeed before
        // base.Deactivate hides the visuals.
        coroutine = ResetSpeed(delay);
        StartCoroutine(coroutine);

        playerMotor.cameraShake.StopShake();

        theCollider.enabled = false;
        base.Deactivate(delay);
    }

    public override void Expire()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("expire", 1f, 1f, 0f, "expired");

        Deactivate(0.7f);
    }

    protected override IEnumerator DeactivateShortBurst(float delay = 0f)
    {
        // Unlike the base, this does not set deactivating while waiting; the base Update has
        // already zeroed timer, so the countdown still does not restart.
        yield return Yielders.Get(delay);
        
        // Always ends with a 0.7 s ramp, the same delay Expire uses.
        Deactivate(0.7f);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("DeathCollider") && collisionFlashPS != null)
        {
            collisionFlash.position = transform.position + theCollider.center;
            collisionFlashPS.Emit(5);
        }
    }

    public void ActivateGapCover()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "ActivateGapCover");
    }

    public void DeactivateGapCover()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "DeactivateGapCover");
    }
}
