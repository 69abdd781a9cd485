/*
 * Protects the player from breakable obstacles. Activate enables a trigger sphere and resets a hit
 * count, and touching a breakable obstacle's death collider outside a sync move pops the shield
 * after half a second. Each Deactivate call counts one hit and ends the shield only when hits
 * equals strength, which Start sets to 1.
 */
using UnityEngine;

public class PowerUpShield : PowerUp
{
    public Transform collisionFlash;
    public Animator animator;

    SphereCollider theCollider;
    ParticleSystem collisionFlashPS;

    public int strength = 1;
    int hits = 0;

    protected override void Start()
    {
        base.Start();
        theCollider = GetComponent<SphereCollider>();
        // The collider stays off until activation, so no trigger fires while the shield is
        // inactive.
        theCollider.enabled = false;

        if (collisionFlash != null)
        {
            collisionFlash = (Transform)Instantiate(collisionFlash);
            collisionFlashPS = collisionFlash.GetComponent<ParticleSystem>();
        }

        strength = 1;
    }

    public override void Activate(float duration = 0f, bool fromInventory = false)
    {
        if (powerUpper.IsSpeedActive()) return;

        base.Activate(duration, fromInventory);

        Singlet<GameState>.Instance.playStats.shields++;

        theCollider.enabled = true;
        hits = 0;

        if (animator != null)
        {
            animator.SetTrigger(HashIDs.enter);
        }

		NotificationCenter.DefaultCenter.PostNotification(this, "ShieldActive");
    }

    public override void Expire()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("expire", 1f, 1f, 0f, "expired");

        Deactivate(0.5f);
    }

    public void Deactivate(bool playFX, float delay = 0f)
    {
        if (!isActive) return;

        // The flash and pop sound play before the hit is counted, even when that hit does not end
        // the shield.
        FlashTheLight();

		// hit might happen when it is still flashing, will not play fx
		if (fx.activeSelf)
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("shieldPop", transform);

        Deactivate(delay);
    }
    
    public override void Deactivate(float delay = 0f)
    {
        if (!isActive) return;

        hits += 1;
        // With strength 1 the first call ends the shield, and calls from Expire count as hits too.
        if (hits != strength) return;
        
        base.Deactivate(delay);

        if (delay > 0f)
        {
            // The collider is disabled together with the delayed DeactivatePowerup.
            Invoke("DisableCollider", delay);
        }
        else
        {
            DisableCollider();
        }

        flashing = false;
    }
    
    public void DisableCollider()
    {
        theCollider.enabled = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("DeathCollider"))
        {
            Obstacle obs = other.GetComponent<Obstacle>();
            if (obs != null)
			if (obs.breakableObstacle != null && !powerUpper.character.state.syncMoveActive)
            {
                Deactivate(true, 0.5f);
            }
        }
    }

    public void FlashTheLight()
    {
        if (collisionFlashPS != null)
        {
            // Particles are emitted at the sphere collider's world center.
            collisionFlash.position = transform.position + theCollider.center;
            collisionFlashPS.Emit(2);
        }
    }
}
