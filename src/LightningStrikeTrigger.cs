/*
 * When the running player first enters after each enable, once the game has started, schedules a
 * strike on the LightningStrike component of this item's parent module. That component is looked
 * up when the world item initialises, and the trigger disables itself if the module has none.
 */
using UnityEngine;

/// <summary>
/// Trigger for invoking a lightning's strike sequence
/// </summary>
public class LightningStrikeTrigger : MonoBehaviour 
{
    public float delay;
    public WorldItem worldItem;

    private bool triggered;
    private LightningStrike lightningStrike;

    void Awake()
    {
        if(worldItem == null)
            worldItem = GetComponent<WorldItem>();

        worldItem.OnInit += OnInitHandle;
    }

    void OnEnable()
    {
        triggered = false;
    }

    void OnInitHandle()
    {
        lightningStrike = worldItem.parentModule.GetComponent<LightningStrike>();

        if(lightningStrike == null)
            enabled = false;
    }

    void OnTriggerEnter()
    {
        if(!triggered && lightningStrike != null && Singlet<GameState>.Instance.gameStarted && Singlet<GameState>.Instance.playerMotor.state.running)
        {
            // Unreversed modules strike after a fixed 0.5 s, and reversed ones after the
            // configured delay.
            if(!lightningStrike.levelModule.reversed)
                Invoke("Strike", 0.5f);
            else
                Invoke("Strike", delay);

            triggered = true;
        }
    }

    void Strike()
    {
        lightningStrike.Strike();
    }
}
