/*
 * A projectile moves in two phases. Shoot pins it to a parent transform, and ReleaseItem, invoked
 * after the release delay, starts its flight. In flight it lerps from the release point toward the
 * target plus an offset, and a peak-shaped vertical arc is added on top. Touching the target swaps
 * the hide and show objects, and one second later Deactivate returns it through manager, which
 * must be set beforehand. OnEnable resets the flags so a reused instance starts idle, and
 * OnDisable cancels pending invokes.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Projectile : Instancable {
	public GameObject hideOnImpact;
	public GameObject showOnImpact;

	public string soundFX;

	Transform parentObject;
	Transform targetObj;
	Vector3 targetObjOffset = Vector3.zero;

	bool followTargetObj = true;


	bool itemAtParent = false;
	bool movingToTarget = false;

    float travelSpeed = 100;
	float timeFactor;

	Vector3 startingPoint;
	float t;
	Vector3 targetPos;

	bool collided = false;

	float distance;
	float arcFactor;

	ShootingManager _manager;

	void OnEnable() {
		itemAtParent = false;
		movingToTarget = false;
		targetObj = null;
		collided = false;

		if (hideOnImpact != null) {
			hideOnImpact.SetActive(true);
		}
		if (showOnImpact != null) {
			showOnImpact.SetActive(false);
		}
	}

	void OnDisable() {
		CancelInvoke ();
	}

	void Update () {
		if (itemAtParent) {
			transform.position = parentObject.position;
			transform.rotation = parentObject.rotation;
		} else if (movingToTarget) {
			// Because timeFactor is speed divided by distance, t reaches 1 after distance/speed
			// seconds. For example, 50 units at speed 100 gives t rising by 2 per second, so the
			// flight takes 0.5 s.
			t += timeFactor * Time.deltaTime;
			
			if (collided) {
				movingToTarget = false;
				t = 0;
				if (hideOnImpact != null) {
					hideOnImpact.SetActive(false);
				}
				if (showOnImpact != null) {
					showOnImpact.SetActive(true);
				}
				// movingToTarget is now false, so this impact branch runs only once per flight.
				Invoke("Deactivate", 1);
			} else {
				if (followTargetObj) {
					targetPos = targetObj.position;
				}
				// Vector3.Lerp clamps t to 0..1, so the horizontal position stops at the target
				// once t passes 1.
				transform.position = Vector3.Lerp(startingPoint, targetPos + targetObjOffset, t) + new Vector3(0, Utils.Ease(t, EaseType.Peak) * arcFactor, 0);
			}
		}
	}


	public void Shoot(Transform parent, Transform target, Vector3 targetOffset = default(Vector3), float speed = 100f, float releaseFromParentTime = 0, bool followTarget = true) {
		targetObj = target;
		// When followTarget is false, the flight ends at where the target was at Shoot time, not
		// at release.
		targetPos = targetObj.position;
		targetObjOffset = targetOffset;

		parentObject = parent;

		travelSpeed = speed;

		followTargetObj = followTarget;

		itemAtParent = true;
		Invoke("ReleaseItem", releaseFromParentTime);
	}

	public void ReleaseItem() {
		itemAtParent = false;
		movingToTarget = true;
		startingPoint = transform.position;
		distance = Vector3.Distance(targetObj.position, startingPoint);
		// The arc height scales with distance, so a 50-unit shot has an arc factor of 5.
		arcFactor = distance * 0.1f;
		timeFactor = 1 / (distance / travelSpeed);
		t = 0;

		if (!string.IsNullOrEmpty(soundFX)) {
			MasterAudio.PlaySound3DFollowTransformAndForget(soundFX, transform);
		}
	}

	public bool IsActive() {
		// True while the projectile rides its parent or is in flight.
		return itemAtParent || movingToTarget;
	}

	public ShootingManager manager {
		get { return _manager; }
		set { _manager = value; }
	}

	public void Deactivate() {
		manager.Remove (this);
	}

	void OnCollisionEnter(Collision col) {
		// Only the target's own transform counts; colliders on its children do not set collided.
		if (col.collider.transform == targetObj) {
			collided = true;
		}
	}

	void OnTriggerEnter(Collider col) {
		if (col.transform == targetObj) {
			collided = true;
		}
	}
}
