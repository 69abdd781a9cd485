// Stand-in for UnityEngine's physics (Physics, colliders, Rigidbody, CharacterController and hit records): keeps state; casts and overlaps find nothing; CharacterController.Move moves the transform and reports the host's ground it lands on (not Unity's code).
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public Vector3 moveDirection { get; internal set; }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return new Collider[0];
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            return 0;
        }

        // Nothing collides here, so there is nothing to ignore.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
        }
    }

    public class Collider : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        internal Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        // World bounds: the shape's local box, scaled and placed by the transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                // Rotation is not applied to the size, unlike Unity, whose world bounds enclose
                // the rotated shape.
                Vector3 size = Vector3.Scale(local.size, transform.lossyScale);
                size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 boxSize = Vector3.one;

        public Vector3 center { get; set; }

        public Vector3 size
        {
            get { return boxSize; }
            set { boxSize = value; }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, boxSize);
        }
    }

    public class SphereCollider : Collider
    {
        private float sphereRadius = 0.5f;

        public Vector3 center { get; set; }

        public float radius
        {
            get { return sphereRadius; }
            set { sphereRadius = value; }
        }

        internal override Bounds LocalBounds()
        {
            // Collider.bounds scales this box per axis. Under a scale of (2,1,1), a radius of 0.5
            // gives a 2 by 1 by 1 box, whereas Unity scales a sphere's radius by its largest scale
            // axis.
            return new Bounds(center, Vector3.one * (2f * sphereRadius));
        }
    }

    public class CapsuleCollider : Collider
    {
        private float capsuleRadius = 0.5f;
        private float capsuleHeight = 2f;

        public Vector3 center { get; set; }
        public float radius { get { return capsuleRadius; } set { capsuleRadius = value; } }
        public float height { get { return capsuleHeight; } set { capsuleHeight = value; } }

        internal override Bounds LocalBounds()
        {
            float d = 2f * capsuleRadius;
            // The capsule always stands along local Y. This stub has no direction property, unlike
            // Unity's CapsuleCollider, which can also lie along X or Z.
            return new Bounds(center, new Vector3(d, Mathf.Max(d, capsuleHeight), d));
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
        }
    }

    public class Rigidbody : Component
    {
        private bool gravityOn = true;

        public bool isKinematic { get; set; }
        public bool useGravity { get { return gravityOn; } set { gravityOn = value; } }
        public bool freezeRotation { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        // Nothing integrates forces: the push for one physics step (mass 1) goes straight into velocity.
        public void AddRelativeForce(Vector3 force)
        {
            if (!isKinematic)
            {
                velocity += transform.TransformDirection(force) * Time.fixedDeltaTime;
            }
        }
    }

    // Move shifts the transform by the whole motion: nothing is there to block it.
    public class CharacterController : Collider
    {
        private float controllerHeight = 2f;
        private float controllerRadius = 0.5f;

        public Vector3 center { get; set; }
        public float height { get { return controllerHeight; } set { controllerHeight = value; } }
        public float radius { get { return controllerRadius; } set { controllerRadius = value; } }
        public Vector3 velocity { get; private set; }
        private CollisionFlags collisionFlags;
        // host: the controller stands on ground that physics does not simulate here (a test sets it).
        public bool hostGrounded;

        // host: the height of the ground a level's track colliders would hold up (none by default: nothing blocks).
        public static float? GroundHeight;
        // That ground's collider (a track's ground is tagged GroundCollider), in no scene.
        static Collider ground;

        public bool isGrounded
        {
            get { return hostGrounded || (collisionFlags & CollisionFlags.Below) != 0; }
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 before = transform.position;
            Vector3 after = before + motion;
            collisionFlags = CollisionFlags.None;
            // Unlike Unity, which collides against the scene's colliders, the only solid surface
            // here is a level plane at GroundHeight, and only a move that starts no more than 0.01
            // below it can land on it. With GroundHeight 0, a move from y 0.5 by -1 ends at y 0
            // with Below, while a move starting at y -0.5 passes straight through.
            if (GroundHeight.HasValue && after.y <= GroundHeight.Value && before.y >= GroundHeight.Value - 0.01f)
            {
                after.y = GroundHeight.Value;
                collisionFlags = CollisionFlags.Below;
            }
            transform.position = after;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (after - before) / dt : Vector3.zero;
            if (collisionFlags == CollisionFlags.Below)
            {
                if (ground == null)
                {
                    GameObject g = new GameObject("Ground", true, false);
                    g.tag = "GroundCollider";
                    ground = g.AddComponent<BoxCollider>();
                }
                SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = ground, moveDirection = motion.normalized }, SendMessageOptions.DontRequireReceiver);
            }
            return collisionFlags;
        }

        // host: the controller ran into a collider while moving (physics is not simulated here; a test performs it).
        public void HostHit(Collider other, Vector3 moveDirection)
        {
            SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = other, moveDirection = moveDirection });
        }

        internal override Bounds LocalBounds()
        {
            float d = 2f * controllerRadius;
            return new Bounds(center, new Vector3(d, Mathf.Max(d, controllerHeight), d));
        }
    }
}
