/*
 * Plays the named clip on each enable and starts it at normalizedTime when that lies in 0..1,
 * otherwise at a random point, as with the default -1.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimPlayer : MonoBehaviour {

	public string animName;
	
	private Animation anim;
	
	public float normalizedTime = -1;	
	
	void Awake () 
	{
		anim = GetComponent<Animation>();
	}
	
	void OnEnable ()
	{	
		anim.Play(animName);
		
		if(normalizedTime < 0 || normalizedTime > 1)
		{
			anim[animName].normalizedTime = UnityEngine.Random.Range(0f, 1f);
		}
		else
		{
			anim[animName].normalizedTime = normalizedTime;
		}
	}
}
