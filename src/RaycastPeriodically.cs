/*
 * Casts a ray from rayCastOrigin at a fixed rate in a coroutine and stores the result in collided
 * and hitInfo for other code to read. StartRaycasting starts the loop, and Stop or disabling the
 * component ends it.
 */
using System.Collections;
using UnityEngine;

public class RaycastPeriodically : MonoBehaviour
{
    public Transform rayCastOrigin;
    public Vector3 originOffset;
    public Vector3 directionOffset;
    public float searchDistance = 5f;
    public LayerMask layers;
    /// <summary>
    /// This field hides Component.transform and is set only when DoRaycast starts. Until then it is
    /// null, which the gizmo check relies on.
    /// </summary>
    protected Transform transform;
    public bool collided;
    public RaycastHit hitInfo;
    public int timesPerSec = 60;
    public bool raycasting = true;

    private IEnumerator DoRaycast()
    {
        this.transform = base.gameObject.transform;
        // With no explicit origin, the ray starts from this object.
        if (this.rayCastOrigin == null)
        {
            this.rayCastOrigin = this.transform;
        }
        while (this.raycasting)
        {
            this.collided = Physics.Raycast(this.rayCastOrigin.position + this.rayCastOrigin.TransformDirection(this.originOffset),
                                       this.transform.forward + this.transform.TransformDirection(this.directionOffset),
                                       out this.hitInfo,
                                       this.searchDistance,
                                       this.layers);

            // With the default timesPerSec of 60, each cast waits about 0.0167 s.
            yield return Yielders.Get(1f / this.timesPerSec);
        }
    }

    public void StartRaycasting()
    {
        this.raycasting = true;
        // Stopping all coroutines first ensures only one raycast loop runs after repeated calls.
        this.StopAllCoroutines();
        this.StartCoroutine(this.DoRaycast());
    }

    public void Stop()
    {
        this.StopAllCoroutines();
        // Clearing raycasting also ends a loop that is restarted later, until StartRaycasting sets
        // it again.
        this.raycasting = false;
    }

    void OnDisable()
    {
        this.Stop();
    }

    void OnDrawGizmos()
    {
        if (this.rayCastOrigin != null && this.transform != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawRay(this.rayCastOrigin.position + this.originOffset, (this.transform.forward + this.directionOffset) * this.searchDistance);
        }
    }
}
