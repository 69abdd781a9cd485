/*
 * Runs a wind zone. While the player stays inside and is eligible, it slows the player, starts the
 * struggle mini-game, enables the star spawner and posts WindStarted. DisableWind undoes all of
 * that and posts WindEnded; it is reached from trigger exit, from disabling, and from the
 * SpeedActive, DisableWind and OnPlayerDead notifications. Colliders tagged DeathCollider that
 * carry a CollectorAnimator are told to get blown away on entry and to stop on exit.
 */
using UnityEngine;

[RequireComponent(typeof(StruggleMiniGame))]
public class Wind : MonoBehaviour 
{
    public StruggleMiniGame			struggleMiniGame;
    public FallingObjectSpawner		starSpawner;
    public float					playerSpeedMultiplier = .10f;
    public string					soundName;
    public Obstacle					obstacle;

    CharacterMotor		playerMotor = null;
    /// <summary>
    /// Set only when this zone started a struggle; it guards both the start in OnTriggerStay and
    /// the teardown in DisableWind.
    /// </summary>
    bool                windStruggleStarted = false;

    private void Awake()
    {
        playerMotor = Singlet<GameState>.Instance.playerMotor;

        if (starSpawner == null) {
            starSpawner = GetComponent<FallingObjectSpawner> ();
        }

        if (struggleMiniGame == null) {
            struggleMiniGame = GetComponent<StruggleMiniGame> ();
        }

        // The spawner stays off until a struggle begins.
        if(starSpawner != null)
        	starSpawner.enabled = false;

        if (obstacle == null) {
            obstacle = GetComponent<Obstacle> ();
        }

        obstacle.obstacleSounds.Add(this.transform, null);

        // The three names match handler methods in this class.
        NotificationCenter.DefaultCenter.AddObserver(this, "SpeedActive");
        NotificationCenter.DefaultCenter.AddObserver(this, "DisableWind");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");
    }

    private void OnEnable()
    {
        // Each enable clears the flag so a reused zone can start a new struggle.
        windStruggleStarted = false;

        if (DarkTonic.MasterAudio.MasterAudio.SoundsReady)
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(soundName, transform);
    }

    private void OnDisable()
    {
        DisableWind();
    }

	private void OnTriggerEnter(Collider other)
	{
        if (Singlet<GameState>.Instance.gameStarted)
        {
            if (other.CompareTag("DeathCollider"))
            {
                CollectorAnimator collectorAnimator = other.GetComponent<CollectorAnimator>();

                if (collectorAnimator != null)
                {
                    collectorAnimator.GetBlownAway();
                }
            }
        }
	}

	private void OnTriggerStay(Collider other)
    {
        // Checked on every physics step the player stays inside, so a player who entered while
        // ineligible, for example with Speed or Leap active, is caught as soon as those conditions
        // clear.
        if(!windStruggleStarted)
        {
            if (other.CompareTag("Player"))
            {
                if (!Singlet<GameState>.Instance.gameStarted || playerMotor.state.dead || playerMotor.state.strugglingWind || (!playerMotor.state.running && !playerMotor.state.runningInPlace) || playerMotor.powerUpper.IsPowerActive(ItemType.Speed, ItemType.Leap))
                    return;

                if(Debug.isDebugBuild)
                    Debug.Log("Starting Wind - speed,leap = " + playerMotor.powerUpper.IsPowerActive(ItemType.Speed, ItemType.Leap));

                playerMotor.state.strugglingWind = true;

                // Eases playerMotor.speedMultiplier from its current value to
                // playerSpeedMultiplier over one second, for example from 1 to 0.1, through
                // SetSpeedMultiplier.
                LeanTween.value(this.gameObject, SetSpeedMultiplier, playerMotor.speedMultiplier, playerSpeedMultiplier, 1f);

                struggleMiniGame.StartStruggle();

                if (starSpawner != null)
                    starSpawner.enabled = true;

                windStruggleStarted = true;

                NotificationCenter.DefaultCenter.PostNotification(this, "WindStarted"); 
            }
        }
    }

    void SetSpeedMultiplier(float val)
    {
        playerMotor.speedMultiplier = val;
    }

	void OnTriggerExit (Collider other)
	{
		if (other.CompareTag("Player"))
			DisableWind();
        else if (other.CompareTag("DeathCollider"))
        {
            CollectorAnimator collectorAnimator = other.GetComponent<CollectorAnimator>();

            if (collectorAnimator != null)
            {
                collectorAnimator.StopGettingBlownAway();
            }
        }
	}

    private void DisableWind()
    {
        // Restores state only if this zone started a struggle, so repeated calls from exit, disable and
        // notifications post WindEnded once.
        if (windStruggleStarted)
        {
            // Only raises a slowed multiplier back to 1; a value above 1 is left as it is.
            if (playerMotor.speedMultiplier < 1f)
            {
                playerMotor.speedMultiplier = 1f;
            }

            struggleMiniGame.StopStruggle();

            if (starSpawner != null)
                starSpawner.enabled = false;

            playerMotor.state.strugglingWind = false;
            LeanTween.cancel(this.gameObject); // cancel out all value based tweens in case the wind didn't stop them properly
            NotificationCenter.DefaultCenter.PostNotification(this, "WindEnded");
        }
        windStruggleStarted = false;    
    }

    void SpeedActive()
    {
        DisableWind();
    }

    void OnPlayerDead()
    {
        DisableWind();
    }
}
