/*
 * Emits pooled falling items around spawn points at up to emitRate per second, after delay and for
 * duration seconds; a negative duration means it never stops. Prefabs are drawn by weight through
 * a lookup table built in Start. Each item either gets a gravity-free rigidbody velocity and spin,
 * or is tweened along direction and can then be handed to MoveToCharacter toward finalTarget.
 * FixedUpdate tracks each item's age in parallel lists and returns items to the instancer once
 * they reach lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

public class FallingObjectSpawner : MonoBehaviour
{
	public float duration = -1f;

	public float emitRate = 10f;

	public float emitRadius = 7.2f;

	public float tweenTime = 1f;

	public float lifetime = 1f;

	public Transform[] spawnPoints;

	public WeightedItem[] prefabs;

	public float delay;

	public bool usePhysics;

	public Vector3 direction;

	public float moveMin;

	public float moveMax;

	public Vector3 rotationDirection;

	public float rotateMin;

	public float rotateMax;

	public bool moveToFinalTarget;

	public Transform finalTarget;

	private List<Instancable> activeItems = new List<Instancable>();

	private List<float> activeTime = new List<float>();

	private List<int> deactivate = new List<int>();

	private Instancer<Instancable> instancer;

	private float emitTime;

	private float deltaTime;

	private int emitCount;

	private Vector3 velocity;

	private float elapsedTime;

	private float endTime;

	private int totalPrefabWeight;

	private int[] prefabIndexes;

	private void Start()
	{
		instancer = new Instancer<Instancable>();
		for (int i = 0; i < prefabs.Length; i++)
		{
			totalPrefabWeight += prefabs[i].weight;
		}
		// The table has one slot per unit of weight, each holding a prefab index. For example,
		// weights 1 and 3 give [0,1,1,1], so a uniform pick chooses the second prefab three times
		// in four.
		int slot = 0;
		prefabIndexes = new int[totalPrefabWeight];
		for (int j = 0; j < prefabs.Length; j++)
		{
			// Each pool is sized to the prefab's share of the items alive at once. For example,
			// emitRate 10, lifetime 1 and a weight of 3 out of 4 give (int)7.5 = 7.
			instancer.CreateObjectPool(prefabs[j].worldItem, (int)(emitRate * lifetime * prefabs[j].weight / totalPrefabWeight));
			int k = 0;
			while (k < prefabs[j].weight)
			{
				prefabIndexes[slot] = j;
				k++;
				slot++;
			}
		}
		if (finalTarget == null && Singlet<GameState>.IsReady())
		{
			finalTarget = Singlet<GameState>.Instance.playerMotor.transform;
		}
		endTime = duration + delay;
		LeanTween.init();
	}

	private void FixedUpdate()
	{
		elapsedTime += Time.deltaTime;
		if (emitRate <= 0f || elapsedTime < delay)
		{
			return;
		}
		if (duration >= 0f && endTime < elapsedTime)
		{
			return;
		}
		deltaTime = Time.deltaTime;
		emitTime += deltaTime;
		// Counts whole emit intervals accrued; rate 10 gives a 0.1 s interval. At most one item is
		// emitted per step, and the accumulator is then reset to zero, so leftover time is
		// dropped.
		emitCount = Mathf.FloorToInt(emitTime / (1f / emitRate));
		if (emitCount > 0)
		{
			Transform spawnPoint;
			if (spawnPoints.Length > 0)
			{
				spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
			}
			else
			{
				spawnPoint = spawnPoints[0];
			}
			int pick = Random.Range(0, totalPrefabWeight);
			Instancable instancable = instancer.CreateInstance(prefabs[prefabIndexes[pick]].worldItem, spawnPoint.position + Random.insideUnitSphere * emitRadius, Random.rotation);
			activeItems.Add(instancable);
			activeTime.Add(0f);
			// The velocity field keeps the value from the latest emission, and MoveObjectToPlayer
			// reads it later.
			velocity = direction * Random.Range(moveMin, moveMax);
			Vector3 spin = rotationDirection * Random.Range(rotateMin, rotateMax);
			if (usePhysics)
			{
				Animation itemAnimation = instancable.GetComponentInChildren<Animation>();
				if (itemAnimation != null)
				{
					itemAnimation.enabled = false;
				}
				Rigidbody body = instancable.GetComponentInChildren<Rigidbody>();
				if (body != null)
				{
					body.isKinematic = false;
					body.useGravity = false;
					// The velocity direction is taken in the spawn point's local space.
					body.velocity = spawnPoint.TransformDirection(velocity);
					body.angularVelocity = spin;
				}
			}
			else
			{
				// A non-physics item moves by velocity in local space over tweenTime, and spin
				// serves as its target local Euler rotation.
				LTDescr tween = LeanTween.moveLocal(instancable.go, instancable.transform.localPosition + velocity, tweenTime);
				if (moveToFinalTarget)
				{
					tween.setOnComplete(MoveObjectToPlayer, instancable);
				}
				LeanTween.rotateLocal(instancable.go, spin, tweenTime);
			}
			emitTime = 0f;
		}
		deactivate.Clear();
		// Ages each item by the step time; an item is collected once its age reaches lifetime.
		for (int i = 0; i < activeTime.Count; i++)
		{
			if (activeTime[i] >= lifetime)
			{
				deactivate.Add(i);
			}
			else
			{
				activeTime[i] += deltaTime;
			}
		}
		foreach (int item in deactivate)
		{
			// Physics items are stopped, made kinematic and moved to the world origin before they
			// go back to the pool.
			Rigidbody body = activeItems[item].GetComponentInChildren<Rigidbody>();
			if (body != null && !body.isKinematic)
			{
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
				body.isKinematic = true;
				body.transform.position = Vector3.zero;
			}
			instancer.Add(activeItems[item]);
			activeItems.RemoveAt(item);
			activeTime.RemoveAt(item);
		}
	}

	private void MoveObjectToPlayer(object obj)
	{
		if (finalTarget != null)
		{
			MoveToCharacter moveToCharacter = ((Instancable)obj).GetComponent<MoveToCharacter>();
			if (moveToCharacter != null)
			{
				moveToCharacter.character = finalTarget;
				// Scales velocity to a per-fixed-step displacement.
				moveToCharacter.startVelocity = velocity * Time.fixedDeltaTime;
				moveToCharacter.enabled = true;
			}
		}
	}

	private void OnDestroy()
	{
		// Destroys the GameObjects of both active and pooled items.
		for (int i = 0; i < activeItems.Count; i++)
		{
			if (activeItems[i] != null)
			{
				Object.Destroy(activeItems[i].go);
			}
		}
		if (instancer != null)
		{
			for (int j = 0; j < instancer.items.Count; j++)
			{
				if (instancer.items[j] != null)
				{
					Object.Destroy(instancer.items[j].go);
				}
			}
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(base.transform.position, emitRadius);
	}
}
