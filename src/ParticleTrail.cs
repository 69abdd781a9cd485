/*
 * Places a copy of the trail prefab on each live particle and moves it with the particle every
 * frame. Copies sit under a new TrailGrp object placed at the particle system's pose at Start. The
 * copy for index i is created the first time that many particles are alive, reused afterwards, and
 * hidden whenever fewer particles are alive.
 */
using UnityEngine;

public class ParticleTrail : MonoBehaviour
{
	public ParticleSystem particleSystem;
	public Transform      trail;

	private Transform[]           trailObjs;
	private ParticleSystem.Particle[] particles;
	private Transform             parent;
	/// <summary>
	/// Caps the tracked particles at 150, since GetParticles returns no more than the buffer holds.
	/// </summary>
	private int                   maxParticleCount = 150;
	private ParticleSystem.MainModule main;
	private Transform             trans;

	void Start() {
		main      = particleSystem.main;
		trans     = particleSystem.transform;
		trailObjs = new Transform[maxParticleCount];
		particles = new ParticleSystem.Particle[maxParticleCount];

		parent = new GameObject("TrailGrp").transform;
		parent.position = trans.position;
		parent.rotation = trans.rotation;

		// The prefab itself is hidden so that only its copies show.
		trail.gameObject.SetActive(false);
	}

	void LateUpdate() {
		int liveCount = particleSystem.GetParticles(particles);


		for (int i = 0; i < liveCount; i++) {
			if (trailObjs[i] == null) {
				trailObjs[i] = Instantiate(trail, parent);
				// Orientation is set only when a copy is created, facing against the particle's
				// velocity at that moment.
				trailObjs[i].forward = parent.TransformDirection(-particles[i].velocity);
				trailObjs[i].gameObject.SetActive(true);
			}
			
			// World-space particles set the copy's world position; local-space ones set its
			// position relative to TrailGrp.
			if (main.simulationSpace == ParticleSystemSimulationSpace.World)
				trailObjs[i].position = particles[i].position;
			else
				trailObjs[i].localPosition = particles[i].position;
			if (!trailObjs[i].gameObject.activeSelf)
				trailObjs[i].gameObject.SetActive(true);
		}

		for (int i = liveCount; i < trailObjs.Length; i++) {
			if (trailObjs[i] != null && trailObjs[i].gameObject.activeSelf)
				trailObjs[i].gameObject.SetActive(false);
		}
	}
}
