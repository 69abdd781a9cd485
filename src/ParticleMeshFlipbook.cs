/*
 * Shows each live particle of the attached ParticleSystem as a MeshFlipbook, picking the mesh
 * frame from how far through its lifetime the particle is. Flipbooks are created as the live count
 * grows and are kept afterwards. A flipbook with no particle at its index is stopped, and its flip
 * is fixed at creation by flipMode.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleMeshFlipbook : MonoBehaviour
{
	public enum FlipMode { None, Flip, Random }

	public MeshFlipbook flipbookPrefab;
	public float         scale     = 1f;
	public bool          faceCamera;
	public FlipMode      flipMode;

	private List<MeshFlipbook>   flipbooks = new List<MeshFlipbook>();
	private ParticleSystem       ps;
	private ParticleSystem.Particle[] particles;
	private Transform            lookAtObject;

	void Start() {
		ps           = GetComponent<ParticleSystem>();
		// Buffer size is emission rate times start lifetime, rounded up: 12 per second for 1.5
		// seconds gives 18, and GetParticles fills at most that many.
		particles    = new ParticleSystem.Particle[Mathf.CeilToInt(ps.emission.rateOverTime.constant * ps.main.startLifetime.constant)];
		lookAtObject = Camera.main.transform;
	}

	void LateUpdate()
	{
		int liveCount = ps.GetParticles(particles);
		if (liveCount == 0 && flipbooks.Count == 0) return;

		int newFlipbookDiff = liveCount - flipbooks.Count;
		if (newFlipbookDiff > 0) {
			for (int i = 0; i < newFlipbookDiff; i++) {
				var instance = Instantiate(flipbookPrefab, transform);
				flipbooks.Add(instance);
				if (flipMode == FlipMode.Random)
					instance.flip = Random.Range(0, 2) == 1;
				else if (flipMode == FlipMode.Flip)
					instance.flip = true;
				else
					instance.flip = false;
			}
		}

		for (int i = 0; i < flipbooks.Count; i++) {
			if (liveCount > i) {
				// Frame is the elapsed fraction of lifetime times the mesh count: with 8 meshes,
				// lifetime 2 and 0.5 remaining, (2 − 0.5) / 2 × 8 = 6.
				int index = Mathf.FloorToInt((particles[i].startLifetime - particles[i].remainingLifetime)
					/ particles[i].startLifetime * flipbooks[i].meshes.Length);

				flipbooks[i].SetMesh(index);
				flipbooks[i].SetLocalPosition(particles[i].position);
				flipbooks[i].SetLocalScale(particles[i].GetCurrentSize(ps) * scale);
				flipbooks[i].LookAtObject(lookAtObject.position);
				flipbooks[i].SetLocalRotation(particles[i].rotation);
			}
			else
				flipbooks[i].Stop();
		}
	}
}
