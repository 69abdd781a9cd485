/*
 * On its first entry after each enable, advances the level builder to the next module and sets the
 * death plane 50 units below the player's current height.
 */
using UnityEngine;

/// <summary>
/// End of level module trigger.
/// </summary>
public class EndOfLevelModuleTrigger : MonoBehaviour
{
    public CharacterMotor playerMotor;

    private bool triggered;
    private Transform player;

    void Start()
    {
        this.playerMotor = Singlet<GameState>.Instance.playerMotor;
        this.player = this.playerMotor.transform;
    }

    void OnTriggerEnter()
    {
		if(Debug.isDebugBuild) Debug.Log ("END TRIGGER WAS TRIGGERED");

        // The flag is reset only in OnEnable, so each activation of this trigger fires once.
        if (!this.triggered)
        {
            Singlet<LevelBuilder>.Instance.MoveToNextModule(0.2f);
            Singlet<LevelBuilder>.Instance.deathPlane = this.player.position.y - 50.0f;
            this.triggered = true;
        }
    }

    void OnEnable()
    {
        this.triggered = false;
    }
}
