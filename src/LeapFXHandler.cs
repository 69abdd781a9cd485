/*
 * On enable it shows the rocket mesh, hides it after duration, and starts the explosion 0.05 s
 * earlier. A duration of 1 gives a 0.95 s delay.
 */
using UnityEngine;

public class LeapFXHandler : MonoBehaviour
{
	public MeshRenderer	rocket;
	public ParticleSystem explosion;
	public float duration;
	
	private ParticleSystem.MainModule explosionMM;
	
	private void Awake()
	{
		explosionMM = explosion.main;
	}
	
	private void OnEnable()
	{
		rocket.enabled = true;
		
		explosionMM.startDelay = duration - 0.05f;
		Invoke("DisableRocket", duration);
	}
	
	private void OnDisable()
	{
		CancelInvoke();
	}
	
	private void DisableRocket()
	{
		rocket.enabled = false;
	}
}
