using UnityEngine;

/// <summary>
/// Surrounding trigger for a drop off point. This will cause the player to automatically fall after he's jumped past this point.
/// </summary>
public class LandPlayerTrigger : MonoBehaviour {

    void OnTriggerEnter()
    {
        CharacterMotor player = Singlet<GameState>.Instance.playerMotor;
        // Only an airborne player is flagged; a grounded player passing through is left alone.
        if(player.state.inAir)
        {
            player.shouldDodgeWhenGrounded = true;
        }
    }
}
