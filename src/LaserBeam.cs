/*
 * Stretches and rotates the origin transform so it spans to the target, which makes a beam whose
 * length follows both ends. With a positive duration, OnEnable starts a LeanTween ping-pong of one
 * or both ends and Update realigns the beam every frame. Otherwise the ends are placed at their
 * destinations once and the component disables itself. An optional floor reflection sprite is
 * placed below, scaled and faded by height.
 */
using UnityEngine;

public class LaserBeam : MonoBehaviour
{
	public Transform origin;
	public Transform target;
	public bool moveDiagonally = false;
	public bool moveOrigin = false;
	public Vector3 moveOriginTo;
	public bool moveTarget = false;
	public Vector3 moveTargetTo;
	public float duration;
	public float delay;
	public LeanTweenType tweenType = default(LeanTweenType);
	public bool moving = false;
	
	public float laserLength;
	public Transform floorReflection;
	
	Vector3 startScale;
	Vector3 startOriginPos;
	Vector3 startTargetPos;
	
	GameObject targetGo;
	GameObject originGo;

	Transform upVectorObject;
	
	void Awake()
	{
		targetGo = target.gameObject;
		originGo = origin.gameObject;
		// The x scale holds the beam length, so the starting y and z are kept for every later
		// rescale.
		startScale = origin.localScale;
		
		laserLength = Vector3.Distance(origin.position, target.position);
		origin.localScale = new Vector3(laserLength, startScale.y, startScale.z);

		// Taken after scaling; StartMoving resets both ends to these on each enable.
		startOriginPos = origin.localPosition;
		startTargetPos = target.localPosition;

		upVectorObject = Camera.main.transform;
	}

	void OnEnable()
	{
        if (duration > 0)
        {
		    StartMoving();
        }
        else
        {
		    origin.localPosition = moveOriginTo;
		    target.localPosition = moveTargetTo;
		    AlignBeam();
        }

		if (floorReflection)
		{
            // Mirrors the origin's destination height below zero, raised by 0.1, with z set to 0.
            PositionReflection(new Vector3(moveOriginTo.x, -moveOriginTo.y + .1f, 0));
		}

        if (duration <= 0)
        {
            // Disabling here also runs OnDisable, which clears moving; a still beam needs no
            // per-frame alignment.
            enabled = false;
        }
	}
	
	void OnDisable()
	{
		StopMoving();
	}
	
	void Update()
	{
		if (moving)
		{
			AlignBeam();
		}
	}
	
	public void AlignBeam()
	{
		origin.right = target.localPosition - origin.localPosition;

		laserLength = Vector3.Distance(origin.position, target.position);
		origin.localScale = new Vector3(laserLength, startScale.y, startScale.z);
	}
	
	public void StartMoving()
	{
		// A negative delay is replaced by a random one once, and later enables reuse that value; a
		// duration of 2 gives a delay from 0 to 2.
		if (delay < 0)
		{
			delay = Random.Range(0, duration);
		}
		
		origin.localPosition = startOriginPos;
		target.localPosition = startTargetPos;
		
		if (moveDiagonally)
		{
			if (Random.Range(0, 2) == 1)
			{
				moveTarget = true;
			}
			else
			{
				moveTarget = false;
			}
			
			// In diagonal mode exactly one end moves, picked at random.
			moveOrigin = !moveTarget;
		}
		
		moving = true;
		if (moveTarget)
		{
			LeanTween.moveLocal(targetGo, moveTargetTo, duration).setEase(tweenType).setLoopPingPong().setDelay(delay);
		}
		if (moveOrigin)
		{
			LeanTween.moveLocal(originGo, moveOriginTo, duration).setEase(tweenType).setLoopPingPong().setDelay(delay);
		}
	}
	
	public void StopMoving()
	{
		moving = false;

		if (LeanTween.isTweening(originGo))
		{
			LeanTween.cancel(originGo);
		}
		
		if (LeanTween.isTweening(targetGo))
		{
			LeanTween.cancel(targetGo);
		}
	}

	public void PositionReflection(Vector3 pos = default(Vector3))
	{
		if (floorReflection)
		{
			Vector3 startReflectionScale = floorReflection.localScale;

			// A pos.y of -2.5 gives 0.5: height 4 and alpha 0.5. Five or more units down gives
			// height 8 and full transparency, and under 1.25 units the height is clamped to 2.
			float distToMoveDown = Mathf.Clamp01(Mathf.Abs(pos.y) / 5);

			floorReflection.localPosition = pos;
			floorReflection.localScale = new Vector3(Vector3.Distance(origin.position, target.position), 
			                                         Mathf.Clamp(distToMoveDown * 8, 2, 10), 
			                                         startReflectionScale.z);

			SpriteRenderer reflectionRenderer = floorReflection.GetComponent<SpriteRenderer>();
			Color reflectionColor = reflectionRenderer.color;
			reflectionColor.a = Mathf.Lerp(1, 0, distToMoveDown);
			reflectionRenderer.color = reflectionColor;
		}
	}
}
