/*
 * Shortly after being enabled, casts one ray per listed lane from a point offset from the origin
 * transform. It hands the root of whatever each ray hits to the obstacle manager for removal. Rays
 * are spaced sideways by the player motor's lane width, and the same rays are drawn as editor
 * gizmos.
 */
using UnityEngine;

public class ObstacleRemoverRaycast : MonoBehaviour
{
	public Lane[] lanes;
	public Transform orginTransform;

	private CharacterMotor playerMotor;
	private ObstacleManager obstacleManager;

	public float delay = 0.1f;
	public Vector3 offset = new Vector3 (0f, 0.5f, 0f);
	public float distance = 10f;
	public Vector3 direction = -Vector3.forward;
	public LayerMask layerMask = 1 << 11;

	private void Awake ()
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;

		obstacleManager = GameObject.FindGameObjectWithTag ("ObstacleManager").GetComponent<ObstacleManager> ();

		if (orginTransform == null)
			orginTransform = transform;
	}

	void OnEnable ()
	{
		// Runs once per enable after the delay, and OnDisable cancels it if the object is disabled
		// first.
		Invoke ("RemoveObstacles", delay);
	}

	void OnDisable ()
	{
		CancelInvoke ();
	}

	void RemoveObstacles ()
	{
		RaycastHit hit;

		Vector3 origin = orginTransform.position + orginTransform.TransformDirection (offset);
		Vector3 laneOff = playerMotor.laneWidth * orginTransform.right;
		Vector3 dir = orginTransform.TransformDirection (direction);

		for (int i = 0; i < lanes.Length; i++) 
		{
			// Each lane's integer value times the lane width shifts the ray along the origin's
			// right axis, so a lane with value 1 and a width of 2.4 starts 2.4 units to the right.
			Ray ray = new Ray(origin + laneOff * (int)lanes[i], dir);

			if(Physics.Raycast (ray, out hit, distance, layerMask))
			{
				obstacleManager.Remove(hit.transform.root);
			}
		}
	}

	void OnDrawGizmos ()
	{
		Vector3 laneOff = orginTransform.right;
		Vector3 origin = orginTransform.position + orginTransform.TransformDirection (offset);
		Vector3 dir = orginTransform.TransformDirection (direction);

		// When no motor has been cached yet, a fixed lane width of 2.4 is used.
		if (playerMotor != null)
			laneOff *= playerMotor.laneWidth;
		else
			laneOff *= 2.4f;

		for (int i = 0; i < lanes.Length; i++) 
		{
			Vector3 p = origin + laneOff * (int)lanes[i];

			Gizmos.DrawLine(p, p + dir * distance);
		}
	}
}
