/*
 * Casts one ray every frame from this object along its forward direction. The result goes into
 * collided and hitInfo, and OnCollision is invoked on a hit. CastRay can also be called directly
 * with extra local-space offsets. It writes origin, direction and hitInfo each time, so these
 * fields always describe the most recent cast, whether from Update or an outside call.
 */
using System;
using UnityEngine;

public class RaycastEveryFrame : MonoBehaviour
{
    public float searchDistance = 10f;
    public Vector3 positionOffset;
    public Vector3 directionOffset;
    public LayerMask layers;
    protected Transform trans;
    public bool collided;
    public RaycastHit hitInfo;
    public CharacterController characterController;
    [HideInInspector]
    public Vector3 origin;
    [HideInInspector]
    public Vector3 direction;
    public Action OnCollision;

    void Awake()
    {
        this.trans = base.gameObject.transform;
        if (this.characterController == null)
        {
            this.characterController = this.GetComponent<CharacterController>();
        }
    }

    void Update()
    {
        // Update adds no extra offsets, so only the inspector offsets apply.
        this.collided = this.CastRay(Vector3.zero, Vector3.zero);
        if (this.collided && this.OnCollision != null)
        {
            this.OnCollision();
        }
    }

    public bool CastRay(Vector3 addOriginOffset = default(Vector3), Vector3 addDirectionOffset = default(Vector3))
    {
        this.origin = this.trans.position;
        Vector3 offset = this.positionOffset + addOriginOffset;
        // The offset is rotated into world space with the transform, so (0, 0, 1) always means one
        // unit ahead of the object.
        if (offset != Vector3.zero)
        {
            this.origin += this.trans.TransformDirection(offset);
        }

        if (this.characterController != null)
        {
            // The controller centre is added as a world vector without rotation, which lifts the
            // origin to the body's middle.
            this.origin += this.characterController.center;
        }
        // The direction is forward plus a rotated offset and is not normalized. For example, a
        // directionOffset of (1, 0, 0) tilts the ray 45 degrees to the local right.
        this.direction = this.trans.forward + this.trans.TransformDirection(this.directionOffset + addDirectionOffset);
        return Physics.Raycast(this.origin, this.direction, out this.hitInfo, this.searchDistance, this.layers);
    }

    void OnDrawGizmos()
    {
        if (this.trans != null)
        {
            Gizmos.color = Color.red;
            if (this.characterController != null)
            {
                Gizmos.DrawRay(this.trans.position + this.characterController.center + this.positionOffset, (this.trans.forward + this.directionOffset) * this.searchDistance);
            }
            else
            {
                Gizmos.DrawRay(this.trans.position + this.positionOffset, (this.trans.forward + this.directionOffset) * this.searchDistance);
            }
        }
    }
}
