/*
 * Deals one point of damage when the player-tagged collider enters while the player is not
 * jumping.
 */
using UnityEngine;

public class GapRailTrigger : MonoBehaviour
{
    void Start () 
    {
    
    }
    
    void OnTriggerEnter (Collider other) 
    {
        if(other.tag == "Player")
        {
            CharacterMotor playerMotor = Singlet<GameState>.Instance.playerMotor;
            if(!playerMotor.state.jump && !playerMotor.state.jumping)
            {
                playerMotor.TakeDamage(other.name, 1);
            }
        }
    }
}
