/*
 * Runs a stomp that waits for the player to touch the ground before it takes effect. Start picks
 * one effect variation by character level and parents the optional pre-stomp effect to the player.
 * Activate cancels any earlier stomp through Deactivate, fires the stomp animation trigger and
 * starts CheckGrounded. On the first grounded frame, CheckGrounded places and plays the effect,
 * knocks the player down, marks the power-up active through the base class, then calls Deactivate
 * after stompDuration. The coroutine field is shared by Activate and Deactivate, so a new stomp
 * always stops the pending one.
 */
using System.Collections;
using UnityEngine;

public class PowerUpStomp : PowerUp
{
    public float stompDuration = 1f;
    public GameObject[] variations;
    public GameObject preStompFX;
    private CharacterMotor playerMotor;
    private Transform playerTrans;
    private Animator anim;
    private bool preStompActive;
    private IEnumerator coroutine;

    protected override void Start()
    {
        base.Start();

        this.playerTrans = this.powerUpper.transform;
        this.playerMotor = this.powerUpper.GetComponent<CharacterMotor>();
        // Character level 10 or higher selects variations[1]; any lower level selects
        // variations[0]. The array must therefore hold at least two entries once level 10 is
        // reached.
        if (Singlet<GameState>.Instance.characterLevel >= 10)
        {
            this.fx = this.variations[1];
        }
        else
        {
            this.fx = this.variations[0];
        }

        this.anim = this.fx.GetComponent<Animator>();
        if (this.anim != null)
        {
            this.anim.enabled = false;
        }

        if (this.preStompFX != null)
        {
            Transform preStompFXTrans = this.preStompFX.transform;
            preStompFXTrans.SetParent(this.playerTrans, false);
            preStompFXTrans.localRotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
            this.preStompFX.SetActive(false);
            this.preStompActive = false;
        }
    }

    public override void Activate(float duration = 0f, bool fromInventory = false)
    {
        // A stomp is refused while the speed power-up is running and not resetting, and no trigger
        // is set.
        if (this.powerUpper.IsSpeedActive())
        {
            return;
        }
        // Deactivate runs first so a second Activate stops the earlier coroutine and resets the
        // trigger before a fresh one starts.
        this.Deactivate(0f);

        this.playerMotor.SetAnimTrigger(HashIDs.stomp, true);
        this.coroutine = this.CheckGrounded();
        base.StartCoroutine(this.coroutine);
    }

    public override void Deactivate(float delay = 0f)
    {
        if (this.preStompActive)
        {
            this.preStompFX.SetActive(false);
            this.preStompActive = false;
        }
        if (this.coroutine != null)
        {
            base.StopCoroutine(this.coroutine);
        }

        this.playerMotor.animator.ResetTrigger(HashIDs.stomp);
        // Cleanup above always runs, but the effect animator and base deactivation are skipped
        // unless the grounded branch already called base.Activate.
        if (!this.isActive)
        {
            return;
        }

        if (this.anim != null)
        {
            this.anim.enabled = false;
        }
        base.Deactivate(delay);
    }

    private IEnumerator CheckGrounded()
    {
        // The loop polls once per frame and ends without stomping if the player dies or a synced
        // move begins.
        while (!this.playerMotor.state.dead)
        {
            if (this.playerMotor.state.syncMoveActive)
            {
                yield break;
            }
            if (!this.playerMotor.controller.isGrounded)
            {
                yield return null;
            }
            else
            {
                this.transform.rotation = this.playerTrans.rotation;
                // Puts the effect one unit in front of the player, facing the same way.
                this.transform.position = this.playerTrans.position + this.playerTrans.forward;

                // Speed drops to a tenth for a single frame and is restored after the yield below.
                this.playerMotor.speedMultiplier = 0.1f;

                this.anim.enabled = true;
                this.anim.Play(HashIDs.stomp, 0, 0f);
                this.playerMotor.SetAnimBool(HashIDs.isGrounded, true, false);

                // The lie-down lasts half a second longer than the stomp, for example 1.5 s for
                // the default stompDuration of 1.
                this.playerMotor.LieDown(this.stompDuration + 0.5f);
                this.playerMotor.cameraShake.Shake(2f, 0.1f);

                if (this.preStompActive)
                {
                    this.preStompFX.SetActive(false);
                    this.preStompActive = false;
                }
                // Landing a stomp while sinking posts StopStruggle and clears the sinking flag.
                if (this.playerMotor.state.sinking)
                {
                    NotificationCenter.DefaultCenter.PostNotification(this, "StopStruggle");
                    this.playerMotor.state.sinking = false;
                }

                base.Activate(0f, false);
                Singlet<GameState>.Instance.playStats.stomps++;
                yield return null;
                this.playerMotor.ResetSpeedMultiplier();
                yield return Yielders.Get(this.stompDuration);

                this.Deactivate(0f);
                yield break;
            }
        }
    }
}
