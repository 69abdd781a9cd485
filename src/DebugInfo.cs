/*
 * Shows the character's vertical velocity in a GUIText every frame, with one state line below it
 * taken from the controller's grounded flag or the animator's booleans. Start must run first so
 * the text component is fetched.
 */
using UnityEngine;

public class DebugInfo : MonoBehaviour
{
    public CharacterController controller;
    public Animator animator;

    private GUIText text;

    private void Start()
    {
        text = GetComponent<GUIText>();
        text.fontSize = 20;
    }

    private void Update()
    {
        text.text = "vel Y: " + controller.velocity.y;

        // The chain stops at the first match, so grounded wins over any animator flag, and with no
        // match only the velocity line is shown.
        if (controller.isGrounded)
            text.text += "\nisGrounded";
        else if (animator.GetBool("isFalling"))
            text.text += "\nisFalling";
        else if (animator.GetBool("jumping"))
            text.text += "\njumping";
        else if (animator.GetBool("dodgeDown"))
            text.text += "\ndodgeDown";
        else if (animator.GetBool("inAir"))
            text.text += "\ninAir";
    }
}
