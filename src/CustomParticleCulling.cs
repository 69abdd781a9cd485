/*
 * Pauses and resumes a particle system by whether a fixed sphere around this object is visible to
 * the main camera, through a CullingGroup that Start creates and OnDestroy disposes.
 */
using UnityEngine;

public class CustomParticleCulling : MonoBehaviour {

	public ParticleSystem target;
	private CullingGroup m_CullingGroup;
	public float cullingRadius = 10.0f;
	
	void Start ()
	{
		m_CullingGroup = new CullingGroup();
		m_CullingGroup.targetCamera = Camera.main;
		// The sphere uses the position at Start, so moving the object later does not move the
		// watched region.
		m_CullingGroup.SetBoundingSpheres(new BoundingSphere[] { new BoundingSphere(transform.position, cullingRadius) });
		m_CullingGroup.SetBoundingSphereCount(1);
		m_CullingGroup.onStateChanged += OnStateChanged;
	}

	void OnStateChanged (CullingGroupEvent sphere)
	{
		if (sphere.isVisible) {
			target.Play (true);
		} else {
			target.Pause ();
		}
	}
	
	void OnDestroy()
	{
		if (m_CullingGroup != null)
			m_CullingGroup.Dispose();
	}


	void OnDrawGizmos ()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere (transform.position, cullingRadius);
	}
}
