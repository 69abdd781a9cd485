/*
 * Launches the player into a high jump. Activate turns off wall runs, bar jumps and vaults,
 * rescales the motor's speed, gravity and jump multipliers to this component's values, jumps, and
 * grants brief invulnerability. Deactivate re-enables those moves and restores the multipliers,
 * but leaves speed alone while a speed boost, sync move or wind struggle controls it. Level-end
 * and replay notifications decide whether the yahoo sound is forced and kept playing.
 */
using UnityEngine;
using System.Collections;

public class PowerUpLeap : PowerUp
{
	public CharacterMotor playerMotor;

    public float speed = 20f;
    public float gravity = 0.1f;
    public float jumpHeight = 10f;
    public float boostStartRadius = 1f;

	private float boostRadius;
	
    private Vector3 startPos = Vector3.zero;
    private Vector3 pos;

    private bool forceYahoo;
    private float lastSoundTime;

    protected override void Start()
    {
        base.Start();

        playerMotor = Singlet<GameState>.Instance.playerMotor;

		NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
		NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");
    }

    public override void Activate(float duration = 0f, bool fromInventory = false)
    {
        // Does nothing while star speed is active; a leap already running is ended first, so its
        // motor state is restored before being applied again.
        if (powerUpper.IsSpeedActive()) return;
        if (isActive) Deactivate();

        NotificationCenter.DefaultCenter.PostNotification(this, "DisableWind");

		base.Activate(duration, fromInventory);

        playerMotor.EndSyncMove(false);
        playerMotor.tweenManager.StopTween(true);

        playerMotor.powerUpper.Deactivate(ItemType.Stomp, 0f);
        playerMotor.EndWallRun();
        playerMotor.state.wallRunEnabled = false;

        // The multipliers are ratios that bring the motor to the configured values, for example
        // speed 20 over an original speed of 10 gives 2.
        playerMotor.speedMultiplier = speed / playerMotor.originalSpeed;
        playerMotor.gravityMultiplier = gravity / playerMotor.gravity;
        playerMotor.jumpMultiplier = jumpHeight / playerMotor.jumpHeight;

        playerMotor.state.barJumpEnabled = false;
        playerMotor.state.barJumpActive = false;
        playerMotor.state.vaultEnabled = false;
        playerMotor.state.vaultActive = false;

        playerMotor.state.dropEnabled = true;
        playerMotor.secondsInAir = 0f;
        playerMotor.Jump();
        
// In-air moves open only in a window from 0.5 s to 2.15 s after the jump.
if(playerMotor.state.inAirMovesEnabled) {
            StartCoroutine(EnableInAirMoves());
}
        playerMotor.cameraShake.Shake(0.5f, 0.01f);

        startPos = transform.position;

        playerMotor.MakeInvulnerable(0.8f, 0f);

        Singlet<GameState>.Instance.playStats.rocketBoosts++;

        float currentTime = Time.time;
        // The cheer plays on the first boost of a play and whenever it is forced. Otherwise it
        // needs more than five seconds since the last cheer, and then plays three times in four,
        // since Random.Range(0,4) yields 0 to 3.
        if ((lastSoundTime + 5f < currentTime && Random.Range(0,4) != 0) || forceYahoo || Singlet<GameState>.Instance.playStats.rocketBoosts == 1)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransform("player_yahoo", transform);
            lastSoundTime = currentTime;
        }
    }

    public override void Deactivate(float delay = 0f)
    {
        // Motor state is only restored for a leap that is actually running.
        if (!isActive) return;
        
        base.Deactivate(delay);

        playerMotor.state.barJumpEnabled = true;
        playerMotor.state.wallRunEnabled = true;
        playerMotor.state.vaultEnabled = true;

        playerMotor.gravityMultiplier = 1f;
        playerMotor.jumpMultiplier = 1f;

        // Speed stays boosted while another effect is still driving it.
        if (!powerUpper.IsPowerActive(ItemType.Speed) && !playerMotor.state.syncMoveActive && !playerMotor.state.strugglingWind)
        { 
            playerMotor.speedMultiplier = 1f;
        }

        // don't want to interefere with speed installed sound
        if (!forceYahoo)
        {
            DarkTonic.MasterAudio.MasterAudio.StopSoundGroupOfTransform(transform, "player_yahoo");
        }
    }

    public override int PullPickupItems(float radius)
    {
        Vector3 pullOrigin = transform.position;
        // Pulls from a point at the jump's starting height, ahead of the player by a fifth of the
        // motor's speed; the radius passed in is replaced by five lane widths.
        pullOrigin.y = startPos.y;
        pullOrigin += transform.forward * (playerMotor.speed * 0.2f);

        return PullPickupItems(pullOrigin, playerMotor.laneWidth * 5f);
    }

    IEnumerator EnableInAirMoves()
    {
        yield return Yielders.Get(0.5f);
        playerMotor.state.inAirMovesActive = true;

        yield return Yielders.Get(1.65f);
        playerMotor.state.inAirMovesActive = false;
    }

    IEnumerator BoostPickups()
    {
        startPos = transform.position;

        while (isActive)
        {
            pos = transform.position;
            boostRadius = boostStartRadius + pos.y - startPos.y;
            
            pos.y = startPos.y;

            int colliderCount = Physics.OverlapSphereNonAlloc(pos + playerMotor.speed * playerMotor.transform.forward * 0.1f, boostRadius, hitColliders, 5120);
            for (int i = 0; i < colliderCount; i++)
            {
                BoostItem(hitColliders[i]);
            }

            yield return null;
        }
    }

    void BoostItem(Collider objCollider)
    {
        Rigidbody rigidBody = objCollider.GetComponent<Rigidbody>();
        if (rigidBody == null) return;

        if (rigidBody.isKinematic)
        {
            Animation animantion = objCollider.GetComponent<Animation>();
            if (animantion != null)
            {
                animantion.enabled = false;
            }
            rigidBody.useGravity = true;
            rigidBody.isKinematic = false;
        }

        rigidBody.AddRelativeForce(new Vector3(0f, 80f, 0f));
    }
	
	void OnLevelEnd()
	{
		// Set at level end so the next leap always cheers and Deactivate leaves that sound
		// playing, until a replay clears the flag.
		forceYahoo = true;
	}
	
	void OnReplay()
	{
		forceYahoo = false;
	}

    protected override void OnDrawGizmos()
    {
        if (isActive)
        {
            Gizmos.DrawWireSphere(pos, boostRadius);   
            Gizmos.DrawWireSphere(transform.position, pullRadius);
        }
    }
}
