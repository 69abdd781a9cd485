/*
 * During lane changes, and briefly on jump, drop and dodge-down, hides the player's renderers,
 * plays an effect and sound, and makes the player invulnerable. After the player-init
 * notification, lane-change start and complete call StartWarp and EndWarp. The other moves call
 * Warp, which ends itself after duration seconds. StartWarp does nothing during wind struggle,
 * sinking, a sync move or an active shield, leap or speed power. EndWarp acts only while a warp is
 * running.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WarpController : MonoBehaviour
{
    public CharacterMotor playerMotor;
    public Renderer[] objectToHide;
    public ParticleSystem fx;
    public string sound;
    public bool warping;
    public float duration = 0.1f;

    private Transform thisTrans;
    private Transform fxTrans;

	// Use this for initialization
	void Start ()
    {
        if (playerMotor == null)
        {
            playerMotor = GetComponent<CharacterMotor>();
        }

        thisTrans = transform;
        if (fx != null)
        {
            fxTrans = fx.transform;
        }

        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerInit");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnPlayerDead");
	}

    void OnDisable()
    {
        // Restores the renderers and vulnerability if the component is disabled mid-warp, then
        // drops any pending EndWarp.
        EndWarp();
        CancelInvoke();
    }

    void OnPlayerInit()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("ADDING EVENTS IN WarpController");
        }

        playerMotor.OnChangeLane += StartWarp;
        playerMotor.OnChangeLaneComplete += EndWarp;
        playerMotor.OnJump += Warp;
        playerMotor.OnDrop += Warp;
        playerMotor.OnDodgeDown += Warp;
    }

    void OnPlayerDead()
    {
        EndWarp();
    }

    public void StartWarp()
    {
        if (playerMotor.state.strugglingWind ||
            playerMotor.state.sinking ||
            playerMotor.state.syncMoveActive ||
            playerMotor.powerUpper.IsPowerActive(ItemType.Shield, ItemType.Leap, ItemType.Speed))
        {
            return;
        }

        warping = true;
        playerMotor.EnableInvulnerability();

        for (int i = 0; i < objectToHide.Length; i++)
        {
            objectToHide[i].enabled = false;
        }

        if (fx != null)
        {
            Vector3 pos = fxTrans.localPosition;
            // Raises the effect to 0.4 above the controller centre's height.
            pos.y = playerMotor.controller.center.y + 0.4f;
            fxTrans.localPosition = pos;
            fx.Play();
        }

        if (!string.IsNullOrEmpty(sound))
        {
            MasterAudio.PlaySound3DAtTransformAndForget(sound, thisTrans);
        }
    }

    public void Warp()
    {
        StartWarp();
        if (warping)
        {
            // Restarting the timer means a warp started by back-to-back moves ends duration
            // seconds after the last one.
            CancelInvoke("EndWarp");
            Invoke("EndWarp", duration);
        }
    }

    public void EndWarp()
    {
        if (warping)
        {
            playerMotor.DisableInvulnerability(0.25f);

            for (int i = 0; i < objectToHide.Length; i++)
            {
                objectToHide[i].enabled = true;
            }

            warping = false;
        }
    }
}
