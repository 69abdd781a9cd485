/*
 * Fires star-costing projectiles at breakable obstacles that accept the Star weapon type. It uses
 * an Instancer pool and a shots-per-second limit. Awake fills missing references and can pre-build
 * the pool. The Shoot overloads choose or accept a target, compute an aim offset, then spawn and
 * launch a projectile. Each shot charges cost stars and records the target. FindNearestTarget
 * reads that target on the next search. Projectiles receive this manager and come back to the pool
 * through Remove.
 */
using UnityEngine;

public class ShootingManager : MonoBehaviour
{
    public Transform projectileObject;
    public Instancable projectilePrefab;
    public Transform shooterObject;
    public float releaseTime;
    public float shotsPerSecond = 1f;
    public float shootingSpeed = 50f;
    public float maxDistance = 40f;
    public ObstacleManager obstacleManager;
    public Animator animator;
    public CharacterMotor playerMotor;
    public Collider[] ignoreColliders;
    public int cost = 1;
    public int poolCount;
    private Transform objToShoot;
    private Transform previousTarget;
    private float nextShotTime;
    protected Instancer<Instancable> instancer;
    protected Transform transform;
    private Camera cam;

    void Awake()
    {
        this.transform = base.gameObject.transform;
        this.cam = Camera.main;
        if (this.playerMotor == null)
        {
            this.playerMotor = this.GetComponent<CharacterMotor>();
        }
        if (this.animator == null)
        {
            this.animator = this.GetComponent<Animator>();
        }
        if (this.obstacleManager == null)
        {
            GameObject manager = GameObject.FindGameObjectWithTag("ObstacleManager");
            if (manager != null)
            {
                this.obstacleManager = manager.GetComponent<ObstacleManager>();
            }
        }

        if (this.projectilePrefab == null)
        {
            this.projectilePrefab = this.projectileObject.GetComponent<Instancable>();
        }
        // When poolCount is 0 no pool is pre-built.
        this.instancer = new Instancer<Instancable>(null);
        if (this.poolCount > 0)
        {
            this.instancer.CreateObjectPool(this.projectilePrefab, this.poolCount, true);
        }

        if (this.shooterObject == null)
        {
            this.shooterObject = this.transform;
        }
    }

    public bool Shoot(Transform target, Vector3 targetOffset = default(Vector3), int animHash = 0)
    {
        // A shot needs a living, running player, a non-null target, the cooldown to have elapsed
        // and at least cost stars, with the star count cast to int.
        if (!this.playerMotor.state.dead && this.playerMotor.state.running && target != null && this.nextShotTime <= Time.time && (int)Singlet<GameState>.Instance.playStats.stars >= this.cost)
        {
            Projectile projectile = this.instancer.CreateInstance(this.projectilePrefab, this.shooterObject.position, this.shooterObject.rotation).GetComponent<Projectile>();
            // Collisions are ignored only between the projectile and ignore colliders that are
            // enabled at the moment of firing.
            for (int i = 0; i < this.ignoreColliders.Length; i++)
            {
                if (this.ignoreColliders[i].enabled)
                {
                    Physics.IgnoreCollision(this.ignoreColliders[i], projectile.GetComponent<Collider>());
                }
            }

            // The projectile keeps a reference to this manager, which it can use to return itself
            // through Remove.
            projectile.manager = this;
            projectile.Shoot(this.shooterObject, target, targetOffset, this.shootingSpeed, this.releaseTime, true);
            if (animHash != 0)
            {
                this.animator.SetTrigger(animHash);
            }

            if (this.cost > 0)
            {
                Singlet<GameState>.Instance.RemoveStar(this.cost);
            }
            // The next shot is allowed 1 / shotsPerSecond seconds later. For example, 2 shots per
            // second gives a 0.5 s gap.
            this.nextShotTime = Time.time + 1f / this.shotsPerSecond;
            this.previousTarget = target;
            return true;
        }
        return false;
    }

    public bool Shoot(Vector3 targetOffset = default(Vector3), int animHash = 0)
    {
        return this.Shoot(this.FindNearestTarget(), targetOffset, animHash);
    }

    public bool Shoot(int animHash = 0)
    {
        if (!this.playerMotor.state.dead && this.playerMotor.state.running)
        {
            Transform nearestTarget = this.FindNearestTarget();
            if (nearestTarget != null)
            {
                Vector3 position = Vector3.zero;
                // Aims at the first collider in the target hierarchy. If it sits on a child, the
                // child's local position is used, plus the collider's centre for sphere, capsule
                // or box shapes. For example, a child at (0, 1, 0) with a box centre of (0, 0.5,
                // 0) aims at offset (0, 1.5, 0).
                Collider targetCollider = nearestTarget.GetComponentInChildren<Collider>();
                Transform targetColliderTransform = targetCollider != null ? targetCollider.transform : nearestTarget;
                if (nearestTarget != targetColliderTransform)
                {
                    position = targetColliderTransform.localPosition;
                }

                if (targetCollider != null)
                {
                    if (targetCollider is SphereCollider)
                    {
                        position += ((SphereCollider)targetCollider).center;
                    }
                    else if (targetCollider is CapsuleCollider)
                    {
                        position += ((CapsuleCollider)targetCollider).center;
                    }
                    else if (targetCollider is BoxCollider)
                    {
                        position += ((BoxCollider)targetCollider).center;
                    }
                }

                return this.Shoot(nearestTarget, position, animHash);
            }
        }
        return false;
    }

    public Transform FindTarget(Vector2 screenPoint)
    {
        Transform target = null;
        if (this.obstacleManager != null)
        {
            // The ray reaches a quarter of the camera far plane, for example 250 for a far plane
            // of 1000, and hits only the fixed layer mask.
            Ray ray = this.cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y));
            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, this.cam.farClipPlane / 4f, 2048))
            {
                // Anything hit is expected to carry an Obstacle component.
                BreakableObstacle breakable = hitInfo.transform.GetComponent<Obstacle>().breakableObstacle;
                if (breakable != null && !breakable.broken && (breakable.weaponTypes & WeaponType.Star) == WeaponType.Star)
                {
                    target = hitInfo.transform;
                }
            }
        }
        return target;
    }

    public Transform FindNearestTarget()
    {
        Transform target = null;
        if (this.obstacleManager != null)
        {
            // Candidates start limited to maxDistance. A weight must exceed the running best,
            // which starts at 0, so an obstacle with negative weight is never chosen.
            float bestDist = this.maxDistance;
            float bestWeight = 0f;
            float curDist = 0f;
            for (int i = 0; i < this.obstacleManager.loadedItems.Count; i++)
            {
                if (this.obstacleManager.loadedItems[i].go.activeSelf)
                {
                    BreakableObstacle breakable = ((Obstacle)this.obstacleManager.loadedItems[i]).breakableObstacle;
                    if (breakable != null && !breakable.broken && (breakable.weaponTypes & WeaponType.Star) == WeaponType.Star)
                    {
                        Transform breakableTrans = breakable.transform;
                        // An obstacle that was the last shot's target is skipped once its health
                        // is 1 or lower.
                        if (breakableTrans == this.previousTarget && breakable.health <= 1)
                        {
                            continue;
                        }

                        Vector3 dir = breakableTrans.position - this.transform.position;
                        curDist = dir.magnitude;
                        Vector3 dirToBreakable = dir / curDist;
                        float dot = Vector3.Dot(dirToBreakable, this.transform.forward);

                        // Ignores obstacles within 2 units and those outside about 41 degrees of
                        // forward, since the cosine must exceed 0.75.
                        if (curDist > 2f && dot > 0.75f)
                        {
                            // A higher weight wins outright if it is within maxDistance. An equal
                            // weight wins only when the obstacle is closer than the current best.
                            if ((breakable.weaponTargetWeight > bestWeight && curDist < this.maxDistance) ||
                                (Mathf.Approximately(breakable.weaponTargetWeight, bestWeight) && curDist < bestDist))
                            {
                                bestDist = curDist;
                                target = breakableTrans;
                                bestWeight = breakable.weaponTargetWeight;
                            }
                        }
                    }
                }
            }
        }
        return target;
    }

    public void Remove(Instancable obj)
    {
        this.instancer.Add(obj);
    }
}
