/*
 * Runs a timed power-up on the player. Activate sets a deadline in game time and shows the effect
 * object, progress bar and sound, and Update then watches the time left. In the last flashDuration
 * seconds the effect renderers blink and the power-up expires; with one second or less left it
 * simply ends after the remaining time. Deactivate hides the visuals at once and runs
 * DeactivatePowerup now or after a delay, which clears isActive and fires OnDeactivate. The
 * flashing and deactivating flags stop Update from starting a second countdown, and the renderer
 * states saved in Initialize are restored whenever flashing is cut short.
 */
using UnityEngine;
using System;
using System.Collections;
using Mono.Data.Sqlite;

public class PowerUp : MonoBehaviour
{
    public ItemType type;
    public float defaultDuration = 5f;
    public GameObject progressBar;
    public GameObject fx;
    public string soundName;
    public Vector3 fxOffset = Vector3.zero;
    public bool isActive;
    public bool disablesObjects;
    public float deactivationDelay;
    public float flashDuration = 1.8f;
    public float flashVisTime = 0.4f;
    public float flashHideTime = 0.2f;
	
    public float pullRadius = 1f;
	/// <summary>
	/// Shared buffer for the non-allocating sphere queries here and in subclasses, so a single
	/// query reports at most 32 colliders.
	/// </summary>
	protected Collider[] hitColliders = new Collider[32];
	
	public UIMyProgressBar theProgressBar;
	
	/// <summary>
	/// Absolute game time at which the power-up ends, not a remaining duration; 0 means no
	/// countdown is running.
	/// </summary>
	protected float timer;
	
	public bool pullActive;
	
	protected bool flashing;
	protected bool deactivating;
	
	/// <summary>
	/// Seconds left when the countdown entered the flash window; StartFlashing blinks for this
	/// long.
	/// </summary>
	protected float flashDiff;
	
	/// <summary>
	/// Lets StartProgressBar cancel a hide that EndProgressBar still has pending during its
	/// half-second fade.
	/// </summary>
	protected bool stoppingProgressBar;
	
	protected PowerUpper powerUpper;
	
    protected bool initialized;
	
    protected AudioSource audioSource;

    public Renderer[] fxRenderers;
    protected bool[] enableStates;
    protected Transform transform;
    /// <summary>
    /// Cached result of GetDuration; a negative value means it has not been read from the database
    /// yet.
    /// </summary>
    float powerupDuration = -1f;

    public Action OnActivate;
    public Action OnStartToDeactivate;
    public Action OnDeactivate;
    public Action OnStartFlashing;
    public Action OnFlashHide;
    public Action OnFlashShow;

    private IEnumerator progressbarCoroutine;
    private IEnumerator burstCoroutine;
    private IEnumerator flashCoroutine;

    protected virtual void Start()
    {
        transform = gameObject.transform;
        powerUpper = Singlet<GameState>.Instance.playerMotor.GetComponent<PowerUpper>();
        audioSource = GetComponent<AudioSource>();
    }

    protected virtual void Update()
    {
		if (isActive)
		{
			if ((!deactivating) && (!flashing) && (timer > 0f))
			{
	         	// Example: activation at game time 10 with duration 5 gives timer 15; at 13.3
	         	// flashDiff is 1.7, inside the default 1.8 window, so flashing starts.
	         	flashDiff = timer - Singlet<GameState>.Instance.GetGameElapsedTime();
				if (flashDiff <= flashDuration)
				{
                    // With more than a second left the effect blinks until expiry; otherwise it
                    // ends after the remaining time, and zeroing timer keeps this block from
                    // firing again on later frames.
                    if (flashDiff > 1f)
                    {
                        flashCoroutine = StartFlashing();
                        StartCoroutine(flashCoroutine);
                    }
                    else
                    {
                        burstCoroutine = DeactivateShortBurst(flashDiff);
                        StartCoroutine(burstCoroutine);
                        timer = 0f;
                    }
				}
				else if (flashDiff < 0f)
				{
					Deactivate();
				}
			}
			
			// Runs every frame while active, independent of the countdown.
			if (pullActive)
			{
				PullPickupItems(pullRadius);
			}
		}
    }

    public virtual void Initialize()
    {
        if (fx != null)
        {
            // Renderers and their enabled states are captured before any flashing, because the
            // blink loop turns them off and they must be restored afterwards.
            fxRenderers = fx.GetComponentsInChildren<Renderer>();
            if (fx != null)
            {
                fx.SetActive(false);
            }
        }
		
        if (progressBar != null)
        {
			// The prefab reference is replaced by its instance, so all later code works on the
			// copy.
			progressBar = (GameObject)Instantiate(progressBar);
            theProgressBar = progressBar.GetComponent<UIMyProgressBar>();
            progressBar.SetActive(false);
        }

        if (fx != null)
        {
            enableStates = new bool[fxRenderers.Length];
            for (int i = 0; i < fxRenderers.Length; i++)
            {
                enableStates[i] = fxRenderers[i].enabled;
            }
        }
		
        initialized = true;
        flashing = false;
        deactivating = false;
        // Loads the duration once and caches it for later calls.
        powerupDuration = GetDuration();
    }

    public virtual void Activate(float duration = 0f, bool fromInventory = false)
    {
		// Consumes one stored item first; with none left the call returns before any state
		// changes.
		if (fromInventory)
		{
			if (!ActivateFromInventory())
			{
				return;
			}
		}
		
        if (!initialized)
        {
            Initialize();
        }

        // Drops a DeactivatePowerup still pending from an earlier delayed Deactivate, so a
        // re-activation inside that delay is not switched off afterwards.
        CancelInvoke();

        if (progressbarCoroutine != null) StopCoroutine(progressbarCoroutine);
        if (burstCoroutine != null) StopCoroutine(burstCoroutine);
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);

        // reset the renderers if we are in a flashing mode
        if (flashing)
        {
            for (int i = 0; i < fxRenderers.Length; i++)
            {
                fxRenderers[i].enabled = enableStates[i];
            }
        }

		flashing = false;
        deactivating = false;
		
        isActive = true;
        // With a duration of 0 or less the timer is left unchanged; if it is 0, Update never
        // counts down and the power-up stays active until Deactivate is called.
        if (duration > 0f)
        {
            timer = Singlet<GameState>.Instance.GetGameElapsedTime() + duration;
            // Durations of one second or less get no progress bar.
            if (duration > 1f)
            {
                StartProgressBar(duration);
                powerUpper.PlaceProgressBar();  // A quick fix for the placement
            }
        }

        if (OnActivate != null) OnActivate();

        if (fx != null)
        {
            fx.SetActive(true);
        }

        if (!string.IsNullOrEmpty(soundName))
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget(soundName, transform);
        }
    }
	
	public bool ActivateFromInventory()
	{
		// Stored counts are keyed by the item type's name; a count of 0 or a missing key returns
		// false without writing.
		int inventoryValue = PreviewLabs.PlayerPrefs.GetInt(type.ToString(), 0);
		
		if (inventoryValue > 0)
		{
			PreviewLabs.PlayerPrefs.SetInt(type.ToString(), inventoryValue - 1);

			return true;
		}

		return false;
	}

    public virtual void Expire()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("expire", 1f, 1f, 0f, "expired");

        // Visuals go off at once, but isActive stays true for another 0.1 s until the invoked
        // DeactivatePowerup runs.
        Deactivate(0.1f);
    }

    protected virtual IEnumerator DeactivateShortBurst(float delay = 0f)
    {
        // Set before waiting so Update starts no flashing or second burst during the delay.
        deactivating = true;

        yield return Yielders.Get(delay);

        Deactivate();
    }
    

    public virtual void Deactivate(float delay = 0f)
    {
        if (!initialized) return;

        // Blocks Update's countdown checks until DeactivatePowerup clears the flag.
        deactivating = true;

		// stop flash coroutine
        if (burstCoroutine != null) StopCoroutine(burstCoroutine);
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
		
        if (OnStartToDeactivate != null) OnStartToDeactivate();
        DeactivateVisuals();

        if (delay == 0f)
        {
            DeactivatePowerup();
        }
        else
        {
            // The method is called by name after delay seconds, and the CancelInvoke in Activate
            // can still cancel it.
            Invoke("DeactivatePowerup", delay);
        }
    }

    public virtual void DeactivateVisuals()
    {
        if (progressbarCoroutine != null) StopCoroutine(progressbarCoroutine);
        // Any earlier hide coroutine is replaced, so only one fade of the bar runs at a time.
        progressbarCoroutine = EndProgressBar();
        StartCoroutine(progressbarCoroutine);

        if (fx != null)
        {
			fx.SetActive(false);
        }

        // reset the renderers if we are in a flashing mode
        // this prevents flags from losing their texture
        // if they are deactivated while flashing
        if (flashing)
        {
            for (int i = 0; i < fxRenderers.Length; i++)
            {
                fxRenderers[i].enabled = enableStates[i];
            }
        }

        flashing = false;
    }

    public virtual void DeactivatePowerup()
    {
        // Zeroing timer means a later Activate with no duration does not resume the old countdown.
        isActive = false;
        timer = 0f;

        if (disablesObjects)
        {
            powerUpper.ReEnableDisabledObjectsDelayed(deactivationDelay);
        }

        if (OnDeactivate != null) OnDeactivate();

        deactivating = false;
    }

    protected virtual IEnumerator StartFlashing()
    {
        if (!initialized) yield break;
        float flashTimer = 0f;
        flashing = true;

        if (OnStartFlashing != null) OnStartFlashing();

        // flashing count down
        if (fx != null)
        {
            // Each pass hides for flashHideTime, then shows for flashVisTime, 0.6 s with the
            // defaults; with flashDiff 1.7 the loop runs three passes, starting at 0, 0.6 and 1.2
            // s elapsed, before expiring.
            while (flashTimer < flashDiff)
            {
                for (int i = 0; i < fxRenderers.Length; i++)
                {
                    fxRenderers[i].enabled = false;
                }

                if (OnFlashHide != null) OnFlashHide();
                
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("expire", 1f, 1f, 0f, "expiring");

                yield return Yielders.Get(flashHideTime);
                flashTimer += flashHideTime;

                for (int i = 0; i < fxRenderers.Length; i++)
                {
                    fxRenderers[i].enabled = enableStates[i];
                }

                if (OnFlashShow != null) OnFlashShow();
                yield return Yielders.Get(flashVisTime);
                flashTimer += flashVisTime;

                // Activate or DeactivateVisuals clear flashing; leaving here skips Expire and
                // leaves the ending to that caller.
                if (!flashing) yield break;

                // If the power-up was deactivated elsewhere during the blink, only the expired
                // sound plays and Expire is skipped.
                if (!isActive)
                {
                    flashing = false;
                    DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("expire", 1f, 1f, 0f, "expired");
					yield break;
                }

                yield return null;
            }
        }
        else
        {
            // if no fx then wait for the flashDiff amount
            yield return Yielders.Get(flashDiff);

            if (!flashing) yield break;
        }

        flashing = false;
        // Expire calls Deactivate, and subclasses override it to choose their own delay.
        Expire();
    }

    protected virtual void StartProgressBar( float duration )
    {
        if (progressBar != null)
        {
			stoppingProgressBar = false;
			
            progressBar.SetActive(true);

            // The bar runs from full to empty over the power-up's duration.
            theProgressBar.StartProgress(1f, 0f, duration);
        }
    }

    protected virtual IEnumerator EndProgressBar()
    {
        if (!initialized || progressBar == null) yield break;

		stoppingProgressBar = true;
		
        if (progressBar.activeSelf)
        {
            // Ends the bar, waits half a second, and hides it only if StartProgressBar has not
            // reset stoppingProgressBar in the meantime.
            theProgressBar.EndProgress(0f);

            yield return Yielders.Get(0.5f);
			
			if (!stoppingProgressBar) yield break;
			
            progressBar.SetActive(false);
			
			powerUpper.PlaceProgressBar();
        }
		
		stoppingProgressBar = false;
    }
    
    public virtual int PullPickupItems(float radius)
    {
        return PullPickupItems(transform.position, radius);
    }
	
	public virtual int PullPickupItems(Vector3 pullOrigin, float radius)
	{
		// The returned count cannot exceed the 32-slot buffer.
		int itemsFound = Physics.OverlapSphereNonAlloc(pullOrigin,radius,hitColliders,5120);
        for (int i = 0; i < itemsFound; i++)
        {
			MoveToCharacter mtc = hitColliders[i].GetComponent<MoveToCharacter>();
			if (mtc != null)
			{
                // Each found item with a MoveToCharacter gets this transform as its target and is
                // enabled. It is then moved to layer 0, and its rigidbody is made kinematic
                // without gravity, so physics no longer drives it.
                mtc.character = transform;
				if (!mtc.enabled) mtc.enabled = true;
                hitColliders[i].gameObject.layer = 0;
				Rigidbody r = mtc.rigidbody;
				if (r != null)
				{
					r.useGravity = false;
					r.isKinematic = true;
				}
			}
        }

		return itemsFound;
	}
	
	public virtual float GetDuration()
	{
		if (powerupDuration < 0f)
		{
			powerupDuration = defaultDuration;
            SQLite db = SqlUtils.OpenDB();

			// Quotes in the type name are doubled for the SQL literal; the query returns the
			// highest purchased upgrade value for each upgrade type of this item.
			SqliteDataReader reader = db.ExecuteQuery( "SELECT MAX(UpgradeValue) AS UpgradeValue, UpgradeType FROM Upgrades WHERE Upgraded = 1 AND UpgradeName = '" + type.ToString().Replace("'", "''") + "' GROUP BY UpgradeType" );
			
			while(reader.Read())
			{
				// Only a non-null value of the "seconds" type replaces defaultDuration, for
				// example a row (8, "seconds") turns a default of 5 into 8; without such a row the
				// default stays.
				if (!reader.IsDBNull(0) && reader.GetString(1) == "seconds")
				{
					powerupDuration = reader.GetInt32(0);
					
					break;
				}
			}
			
			reader.Close();
			reader = null;
		}
		
		return powerupDuration;
	}

    protected virtual void OnDrawGizmos()
    {
        if (isActive && pullRadius > 0f) 
        {
            Gizmos.DrawWireSphere(transform.position, pullRadius);
        }
    }

}
