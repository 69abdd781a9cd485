/*
 * Keeps a particle system pinned to a target at a local offset. It emits a burst on every OnTap
 * notification. The burst shrinks as the linked struggle's failAmount grows.
 */
using UnityEngine;

public class SpeedKickStarter : MonoBehaviour
{
    public StruggleMiniGame struggle;
    public Transform constrainTo;
    public Vector3 constraintOffset;
    public ParticleSystem particleObject;
    private ParticleSystem.MainModule particleObjectMM;
    private float fxSize = 0.3f;
    protected Transform transform;

    void Awake()
    {
        this.transform = this.gameObject.transform;
        if (this.particleObject == null)
        {
            this.particleObject = this.GetComponent<ParticleSystem>();
        }

        // The tap observer is registered only when a particle system is found.
        if (this.particleObject != null)
        {
            NotificationCenter.DefaultCenter.AddObserver(this, "OnTap");
            this.particleObjectMM = this.particleObject.main;
        }
    }

    void Update()
    {
        if (this.constrainTo != null)
        {
            this.transform.position = this.constrainTo.position + this.constrainTo.TransformDirection(this.constraintOffset);
        }
    }

    void OnTap()
    {
        if (this.struggle != null)
        {
            // Size is 1 - failAmount. For example, failAmount 0.4 gives size 0.6 and start speed
            // 15. Without a struggle the stored 0.3 is used, and a failAmount of 1 or more emits
            // nothing.
            this.fxSize = 1f - this.struggle.failAmount;
        }
        if (this.fxSize > 0f)
        {
            this.particleObjectMM.startSize = this.fxSize;
            this.particleObjectMM.startSpeed = 25f * this.fxSize;
            this.particleObject.Emit(50);
        }
    }
}
