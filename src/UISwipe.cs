using System.Collections;
using UnityEngine;

/// <summary>
/// This class handles the logic for swipeing windows (world swipe) to move the window x and y position.
/// Derives Monobehaviour
/// </summary>
public class UISwipe : MonoBehaviour
{
	//swipe window always come to a stop. Control how it goes to stop here.
	public float velocity = 0;									//the speed to stop at
	/// <summary>
	/// Fraction of speed lost per frame while stopping. Example: 0.1 keeps 90% each frame.
	/// </summary>
	public float damping = 0.1f;								//controls the lag time to stop between swipes.
	public Vector3 direction = Vector3.zero;					//Direction of swipe

	//we need delegates to message in this class, thus the new type
	public delegate void SwipeDelegate();

	//we need some way to constrain this swiperer to some boundary
	public float minX;											//the minimum x point this can swipe to
	public float maxX;											//the maximum x point this swiper can swipe to
	public float minY;                                          //the minimum y point this can swipe to
	public float maxY;                                          //the maximum y point this can swipe to
	public Vector2 multiplier = Vector2.one;					//a generic scale vector to be multipled against all move input.

	private bool stopping;										//Private flag to determine if the swiper is currently coming to rest or has come to rest
	/// <summary>
	/// Hides Component.transform with the cached reference that is set in Awake.
	/// </summary>
	protected Transform transform;								//A reference to our transform itself, Private, cached for setting position
	
	public event SwipeDelegate Moving;							//the event that is fired when our position changes
	
	private void Awake()
	{
		//assign the cached transform
		transform = gameObject.transform;
	}

	/// <summary>
	/// Method takes an input vector from a touch or mouse distance delta and moves the swipe window accordingly. Checks for boundaries
	/// </summary>
	public void Move( Vector3 delta )
	{
		// New input cancels any glide that is still running.
		if( stopping )
		{
			StopAllCoroutines();
			stopping = false;
		}
		
		//get the speed
		velocity = delta.magnitude;
		
		//compute the direction
		if( velocity == 0 )
		{
			direction = Vector3.zero;
		}
		else
		{
			// Dividing by the magnitude that was already computed gives a unit vector. A zero
			// delta gives a zero direction, which avoids dividing by zero.
			direction = delta / velocity;        //a simple normalization of the direction. Avoids a recompute of the magnitude as we already computed it
		}
		
		Move();
	}
	
	public void Move( Vector3 normalizedDirection, float speed )
	{
		if( stopping )
		{
			StopAllCoroutines();
			stopping = false;
		}
		
		//get the speed
		velocity = speed;
		
		//set the direction
		direction = normalizedDirection;
		
		Move();
	}

	/// <summary>
	/// Controls movement
	/// </summary>
	private void Move()
	{
		// Subtracted, so the content moves opposite to delta. The sign is part of how the gesture
		// maps to movement.
		Vector3 pos = transform.localPosition - velocity * Vector3.Scale( direction, multiplier );
		
		//now check constraints and clamp if needed
		if( pos.x < minX )
		{
			pos.x = minX;
			// Zeroing an axis at a bound stops the glide pushing past it. When both axes hit,
			// BeginStopping ends early.
			direction.x = 0;
		}
		else if( pos.x > maxX )
		{
			pos.x = maxX;
			direction.x = 0;
		}
		
		if( pos.y < minY )
		{
			pos.y = minY;
			direction.y = 0;
		}
		else if( pos.y > maxY )
		{
			pos.y = maxY;
			direction.y = 0;
		}

		transform.localPosition = pos;   //move the position now
		
		//send event
		if( Moving != null )
		{
			Moving();
		}
	}
	
	/// <summary>
	/// This is called when the player releases the touch input. We are no longer moving, but we need to come to a stop
	/// </summary>
	public void StopMoving()
	{
		if( stopping )
		{
			StopAllCoroutines();
		}
		
		// A zero direction means nothing is left to glide, so speed is cleared at once.
		if( direction == Vector3.zero )   //not moving. do not stop
		{
			velocity = 0;
		}
		else
		{
			StartCoroutine( BeginStopping() );
		}
	}
	
	/// <summary>
	/// This is just a co-routine that uses the damping value to fake it coming to a rest position.
	/// </summary>
	private IEnumerator BeginStopping()
	{
		stopping = true;
		// The glide stops below 0.001. Speed decays geometrically and never reaches zero exactly.
		while( velocity > .001f )
		{
			//check direction
			if( direction.x == 0 && direction.y == 0 )
			{
				stopping = false;
				yield break;
			}
			
			Move();
			velocity -= velocity * damping;
			yield return null;
		}
		
		stopping = false;
	}

	/// <summary>
	/// Allows the parent to define a rectangle for this swipe window to exist within.
	/// </summary>
	/// <param name="minx">Minimum x value.</param>
	/// <param name="maxx">Max x value.</param>
	/// <param name="miny">Min y value.</param>
	/// <param name="maxy">Max y value.</param>
	public void SetBounds( float minx, float maxx, float miny, float maxy )
	{
		minX = minx;
		maxX = maxx;
		minY = miny;
		maxY = maxy;
	}
}
