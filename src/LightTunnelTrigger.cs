using UnityEngine;

/// <summary>
/// Invisible box which triggers the light tunnel objective
/// </summary>
public class LightTunnelTrigger : MonoBehaviour
{
    /// <summary>
    /// The light tunnel which is instantiated on the trigger
    /// </summary>
    public GameObject lightTunnel;

    /// <summary>
    /// Local position
    /// </summary>
    public Vector3 localPosition;

    /// <summary>
    /// Local rotation
    /// </summary>
    public Vector3 localRotation;

    /// <summary>
    /// The screen cover - particle system holding block which performs an overall screen tunnel from start to finish.
    /// </summary>
    public GameObject screenCover;

    /// <summary>
    /// The replacement object is a transform to act as the replacement for this item.
    /// </summary>
    public Transform replacement;

    public WorldItem replacementItem;

    /// <summary>
    /// Reference to the player's character motor
    /// </summary>
    private CharacterMotor playerMotor;

    /// <summary>
    /// Represents whether this trigger has been triggered or not. Triggers only once.
    /// </summary>
    private bool triggered;

    private Transform thisTransform;

    /// <summary>
    /// The odds of this item appearing. 1 out of x times it will appear
    /// </summary>
    public int oddsOfAppearing = 5;

    void Start()
    {
        this.thisTransform = transform;

        if (this.screenCover != null)
        {
            // instantiate a copy and turn it off
            screenCover = (GameObject)Instantiate(screenCover);
            ScreenPlacement s = screenCover.GetComponent<ScreenPlacement>();
            GameObject uiCam = GameObject.FindGameObjectWithTag("UICamera");
            if(s != null && uiCam != null)
            {
                s.renderingCamera = uiCam.GetComponent<Camera>();
            }
            screenCover.SetActive(false);
        }

        // get the replacement world item
        if(replacementItem == null)
        {
            // Needs replacement to be assigned when replacementItem is not, or this throws.
            replacementItem = replacement.GetComponent<WorldItem>();
        }
    }

    void OnEnable()
    {
        this.triggered = false;

        // The portal shows only if no portal objective is present and either no level has been
        // completed yet or a 1 in oddsOfAppearing roll succeeds; otherwise it is swapped out.
        if (!Singlet<GameState>.Instance.IsObjectivePresent("portal") && Singlet<GameState>.Instance.GetLevelCompletedCount() != 0 && UnityEngine.Random.Range(0, oddsOfAppearing) != 0)
        {
            // Delayed by 0.1 seconds rather than run inside OnEnable, so the swap happens after
            // this item is enabled in its module.
            Invoke("ReplaceTrigger", 0.1f);
            return;
        }
    }

    void OnDisable()
    {
        CancelInvoke();
    }


    /// <summary>
    /// Replaces this portal trigger with a prop, obstacle or powerup. This would occur if the portal objective is active and thus no other portal will appear
    /// until it's approved of again.
    /// </summary>
    void ReplaceTrigger()
    {
        // The item type is read from the replacement's own or child WorldItem, but replacementItem
        // is what gets spawned; with none found, the trigger stays as it is.
        WorldItem item = replacement.GetComponentInChildren<WorldItem>();

        if(item == null)
        {
            return;
        }

        if(item.itemType == ItemType.PowerUp)
        {
            PickupItemManager pickupItemManager = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();

            // Each manager call spawns the replacement into this trigger's parent module at this
            // trigger's position and rotation, and it needs a WorldItem on this object.
            pickupItemManager.Add(this.GetComponent<WorldItem>().parentModule, replacementItem, thisTransform.position, thisTransform.rotation, true);
        }
        else if(item.itemType == ItemType.Obstacle)
        {
            ObstacleManager obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
            
            obstacleManager.Add(this.GetComponent<WorldItem>().parentModule, replacementItem, thisTransform.position, thisTransform.rotation, true);
        }
        else if(item.itemType == ItemType.Prop)
        {
            PropManager propManager = GameObject.FindGameObjectWithTag("PropManager").GetComponent<PropManager>();
            
            propManager.Add(this.GetComponent<WorldItem>().parentModule, replacementItem, thisTransform.position, thisTransform.rotation, true);
        }
        else
        {
            PowerUpManager powerUpManager = GameObject.FindGameObjectWithTag("PowerUpManager").GetComponent<PowerUpManager>();
            
            powerUpManager.Add(this.GetComponent<WorldItem>().parentModule, replacementItem, thisTransform.position, thisTransform.rotation, true);
        }

        // Deactivated after the replacement is added, so its position and rotation are read first.
        this.gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!triggered)
        {
            if (other.CompareTag("Player"))
            {
                // The motor is cached from the first player collider that enters.
                if (playerMotor == null)
                    this.playerMotor = other.GetComponent<CharacterMotor>();

                if (playerMotor.state.dead || !playerMotor.state.running)
                {
                    return;
                }

                if (this.screenCover != null)
                {
                    // On first use the cover is just switched on; on reuse its particles are
                    // restarted with a 0.6 second lifetime.
                    if (!this.screenCover.gameObject.activeSelf)
                    {
                        screenCover.SetActive(true);
                    }
                    else
                    {
                        var screenCoverParticles = this.screenCover.GetComponent<ParticleSystem>();
                        var screenCoverMain = screenCoverParticles.main;
                        screenCoverMain.startLifetime = 0.6f;
                        screenCoverParticles.Clear();
                        screenCoverParticles.Play();
                    }
                }

                // Active power ups, tweens, sync moves, wind and tutorials are stopped before the
                // player is put into running-in-place for the mini game.
                this.playerMotor.MakeInvulnerable(1);
                this.playerMotor.EndSyncMove(false);
                this.playerMotor.tweenManager.StopTween(true);
                this.playerMotor.powerUpper.DeactivateAll();

                if (this.playerMotor.state.strugglingWind)
                {
                    NotificationCenter.DefaultCenter.PostNotification(this, "DisableWind");
                }
                if (Singlet<GameState>.Instance.tutorialActive && Singlet<GameState>.Instance.tutorial.playing)
                {
                    Singlet<GameState>.Instance.tutorial.Stop();
                }

                playerMotor.state.running = false;
                playerMotor.state.runningInPlace = true;
                playerMotor.state.miniGameActive = true;

                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("BellTree");

                if (this.lightTunnel != null)
                {
                    Invoke("StartLightTunnelSequence", 0.1f);
                }

                Singlet<GameState>.Instance.playStats.portal++;
                
                this.triggered = true;
            }
        }
    }

    /// <summary>
    /// Hides the player and starts the portal for the end of this level
    /// </summary>
    void StartLightTunnelSequence()
    {
        // Position and rotation are used as world values since no parent is given.
        GameObject go = (GameObject)Instantiate(lightTunnel, localPosition, Quaternion.Euler(localRotation));
        LightTunnel t = go.GetComponent<LightTunnel>();
        t.Init();
        t.screenCover = this.screenCover;

        // Turned off only after the tunnel is built and given the screen cover.
        this.gameObject.SetActive(false);
    }
}
