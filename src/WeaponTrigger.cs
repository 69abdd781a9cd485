/*
 * Sphere trigger that damages any BreakableObstacle it overlaps. Move enables it at a local
 * position, optionally with a temporary radius, and Disable restores the radius read in Start.
 */
using UnityEngine;

public class WeaponTrigger : MonoBehaviour
{
	public WeaponType weaponType;
	public int damageAmount = 1;
	public SphereCollider theCollider;
	public Transform collisionFx;
	private float originalRadius;
	private ParticleSystem collisionFxPS;
	private Collider playerCollider;
	
	void Start()
	{
		playerCollider = Singlet<GameState>.Instance.playerMotor.GetComponent<Collider>();
		// Get components and set them up appropriately
		if (theCollider == null)
		{
			theCollider = this.GetComponent<SphereCollider>();
		}
		// Start must run before Enable or Move, since it supplies both the player collider and
		// this baseline radius.
		originalRadius = theCollider.radius;

		if (collisionFx != null)
			collisionFxPS = collisionFx.GetComponent<ParticleSystem>();
	}
	
	public bool isEnabled
	{
		get { return theCollider.enabled; }
	}
	
	/// <summary>
	/// With no argument, pos is the zero vector, which places the trigger at its parent's origin.
	/// </summary>
	public void Move(Vector3 pos = default(Vector3))
	{
		Enable();
		transform.localPosition = pos;
	}
	
	public void Move(Vector3 pos, float radius)
	{
		Move(pos);
		SetRadius(radius);
	}

	public void SetRadius(float radius)
	{
		theCollider.radius = radius;
	}
	public void ResetRadius()
	{
		theCollider.radius = originalRadius;
	}
	
	public void Enable()
	{
		theCollider.enabled = true;
		// Stops the weapon from touching the player's own collider; this is applied again on every
		// enable.
		Physics.IgnoreCollision(theCollider, playerCollider);
	}
	
	public void Disable()
	{
		ResetRadius();
		theCollider.enabled = false;
	}
	
	void OnTriggerEnter(Collider other)
	{
		BreakableObstacle breakable = other.GetComponent<BreakableObstacle>();
        if (breakable == null)
			return;
		
        breakable.TakeDamage(this);

		if (collisionFxPS != null)
		{
			// Emits one particle at a fixed local offset for each obstacle hit.
			collisionFx.localPosition = new Vector3(0, 1f, 0); // NOTE: Hard coded
			collisionFxPS.Emit(1);
		}
	}
}
