/*
 * Saves particle states to the "starMap" preference as pipe-separated text and rebuilds a particle
 * system from it. TakeSnapshot appends five fields per particle to whatever is already stored;
 * GetSnapshot parses them back into endless-lifetime particles on particleMap, which Start fills
 * from the attached system.
 */
using UnityEngine;
using PreviewLabs;
using System.Text;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSnapshot : MonoBehaviour 
{
	public ParticleSystem particleMap;

	void Start ()
	{		
		if (particleMap == null) 
		{
			particleMap = GetComponent<ParticleSystem>();
		}
	}

	public void TakeSnapshot(ParticleSystem theParticleSystem)
	{
		int cnt = theParticleSystem.particleCount;

		ParticleSystem.Particle[] particlePosArray = new ParticleSystem.Particle[ cnt ];

		theParticleSystem.GetParticles(particlePosArray);

		StringBuilder builder = new StringBuilder(4096);

		Vector3 p;
		
		foreach (ParticleSystem.Particle particle in particlePosArray)
		{
			p = particle.position;

			// Each field ends with '|', so one particle is written as x|y|z|rotation|size|.
			builder.Append(p.x.ToString()).Append("|");
			builder.Append(p.y.ToString()).Append("|");
			builder.Append(p.z.ToString()).Append("|");
			builder.Append(particle.rotation.ToString()).Append("|");
			builder.Append(particle.GetCurrentSize(theParticleSystem).ToString()).Append("|");

			if (Debug.isDebugBuild) 
			{
				Debug.Log(p.x.ToString() + " " + p.y.ToString() + " " + p.z.ToString() + " " + particle.rotation.ToString() + " " + particle.GetCurrentSize(theParticleSystem).ToString());
			}
		}

		// Appends rather than replaces, so repeated snapshots accumulate.
		PlayerPrefs.SetString("starMap", PlayerPrefs.GetString("starMap", string.Empty) + builder.ToString());
	}

	public void GetSnapshot()
	{
		string particleMapString = "starMap";
		
		if (PlayerPrefs.HasKey(particleMapString))
		{
			string[] particlePosArray = PlayerPrefs.GetString(particleMapString).Split('|');
			
			// The trailing '|' leaves an empty last piece, hence Length - 1: two particles give 11
			// pieces and 10 floats.
			float[] particlePosFloats = new float[particlePosArray.Length - 1];
			for(int i = 0; i < particlePosArray.Length - 1; i++)
			{
				particlePosFloats[i] = float.Parse(particlePosArray[i]);
			}

			// Integer division drops any incomplete trailing group of fewer than five values.
			int particleCount = particlePosFloats.Length/5;
			ParticleSystem.Particle[] particleArray = new ParticleSystem.Particle[particleCount];	
			
			int particleIndex = 0;
			int floatIndex = 0;
			while(particleIndex < particleCount)
			{
				particleArray[particleIndex].position = new Vector3(particlePosFloats[floatIndex], particlePosFloats[floatIndex + 1], particlePosFloats[floatIndex + 2]);
				particleArray[particleIndex].rotation = particlePosFloats[floatIndex + 3];
				particleArray[particleIndex].startSize = particlePosFloats[floatIndex + 4];
				// Infinite remaining lifetime keeps restored particles alive.
				particleArray[particleIndex].remainingLifetime = Mathf.Infinity;
				particleIndex++;
				floatIndex += 5;
			}

			particleMap.SetParticles(particleArray, particleCount);
		}
	}
}
