/*
 * Builds a column of laserCount laser beams, with filler pieces between neighbours, and shows a
 * random run of adjacent beams that can slide back and forth. Awake instantiates each beam and
 * filler once, at start plus index times offset. OnEnable picks how many beams to show and where
 * the run begins, and switches on fillers between adjacent visible beams. When alternateTime is
 * positive, a coroutine shifts the run by alternateStep and bounces at either end. Each newly
 * shown beam grows in through FadeIn with its collider off, and OnDisable restores any beam still
 * mid-fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MultiLaserBeam : MonoBehaviour {
	public int laserCount = 3;
	public Transform laserBeam;
	public Transform laserFiller;
	public int maxOnScreen = 2;
	public float alternateTime;
	public float alternateGap = 0.25F;
	public bool vertical;
	public Vector3 start;
	public Vector3 offset;
	public Vector3 angle;
	public int alternateStep = 1;
	public float fadeInDuration = 1.0f;
	public AnimationCurve fadeInAnimCuve = AnimationCurve.Linear(1.0f, 1.0f, 0.0f, 0.0f);

	private Transform[] lasers;
	private LaserBeam[] laserBeams;
	private Transform[] fillers;
	protected Transform transform;
	private int startIndex;
	private int endIndex;
	private int onScreenCount;
	private Dictionary<Transform, Vector3> fadingScales = new Dictionary<Transform, Vector3>();

	void Awake () {
		transform = gameObject.transform;
		lasers = new Transform[laserCount];
		laserBeams = new LaserBeam[laserCount];
		// One filler per gap between consecutive beams.
		fillers = new Transform[laserCount-1];
		for(int z = 0; z < laserCount; z++){
			Vector3 myStart = start + z*offset;
			lasers[z] = (Transform)Instantiate(laserBeam);
			lasers[z].parent = transform;
			lasers[z].localPosition = myStart;
			lasers[z].localRotation = Quaternion.Euler(angle);
			laserBeams[z] = lasers[z].GetComponent<LaserBeam>();
			laserBeams[z].PositionReflection(new Vector3(laserBeams[z].moveOriginTo.x, -myStart.y+0.1F, laserBeams[z].moveOriginTo.z));
		}
		if(maxOnScreen > 1){
			for(int z = 0; z < laserCount-1; z++){
				fillers[z] = (Transform)Instantiate(laserFiller);
				fillers[z].parent = transform;
				fillers[z].localPosition = start + z*offset;
				fillers[z].localRotation = Quaternion.Euler(angle);
			}
		}
	}
	
	void OnEnable (){
		// Example: with maxOnScreen 2 and laserCount 3, onScreenCount is 1 or 2; with 2,
		// startIndex is 0 or 1, so the exclusive endIndex stays within 3.
		onScreenCount = Random.Range(1,maxOnScreen+1);
		startIndex = Random.Range(0,laserCount-onScreenCount+1);
		endIndex = startIndex+onScreenCount;
		bool newLaserOn = false;
		Vector3 oldScale = Vector3.one;

		if(maxOnScreen > 1){
			for(int z = 0; z < laserCount-1; z++){
				fillers[z].gameObject.SetActive(false);
			}
		}
		for(int z = 0; z < laserCount; z++){
			if(z >= startIndex && z < endIndex){
				lasers[z].gameObject.SetActive(true);
				// newLaserOn is true only when the previous index was also shown. The filler in
				// gap z-1 is then centred halfway between the two beams' heights and scaled to the
				// beam length by the y offset.
				if(maxOnScreen > 1 && newLaserOn){
					fillers[z-1].gameObject.SetActive(true);
					fillers[z-1].localPosition = new Vector3(laserBeams[z].moveOriginTo.x, (lasers[z].localPosition.y+lasers[z-1].localPosition.y)/2, 0.01F);
					oldScale = fillers[z-1].localScale;
					fillers[z-1].localScale = new Vector3(laserBeams[z].laserLength, offset.y, oldScale.z);
				}
				newLaserOn = true;
			} else {
				lasers[z].gameObject.SetActive(false);
				newLaserOn = false;
			}
		}
		
		if(alternateTime > 0.0f)
			StartCoroutine(Alternate());
	}
	
	void OnDisable (){
		StopAllCoroutines();
		// Puts back the scale and collider of any beam whose FadeIn was cut short by
		// StopAllCoroutines.
		foreach(KeyValuePair<Transform, Vector3> pair in fadingScales){
			pair.Key.localScale = pair.Value;
			pair.Key.GetComponent<Collider>().enabled = true;
		}
		fadingScales.Clear();
	}
	
	private IEnumerator Alternate () {
		while(alternateTime > 0){
			yield return Yielders.Get(alternateTime);
			// The step reverses at the ends so the run bounces; a run of 2 in 3 beams covers
			// indices 0-1, then 1-2, then 0-1 again.
			if (endIndex == laserCount){
				alternateStep = -Mathf.Abs(alternateStep);
			} else if (startIndex == 0){
				alternateStep = Mathf.Abs(alternateStep);
			}
			startIndex += alternateStep;
			endIndex += alternateStep;
			DeactivateAll();
			yield return Yielders.Get(alternateGap);
			Activate();
		}
	}

	private void DeactivateAll () {
		for(int i = 0; i < laserCount; i++){
			lasers[i].gameObject.SetActive(false);
		}
	}

	private void Activate () {
		for(int i = startIndex; i < endIndex; i++){
			lasers[i].gameObject.SetActive(true);
			StartCoroutine(FadeIn(laserBeams[i].origin));
		}
	}

	private IEnumerator FadeIn (Transform theLaserBeam) {
		theLaserBeam.GetComponent<Collider>().enabled = false;
		float elapsedTime = 0;
		Vector3 scale = theLaserBeam.localScale;
		// Saves the original scale so OnDisable can restore it if the fade is interrupted.
		fadingScales[theLaserBeam] = scale;
		while(elapsedTime < fadeInDuration){
			// The curve is sampled at elapsed seconds for the y scale; the default curve grows y
			// from 0 to 1 over one second.
			theLaserBeam.localScale = new Vector3(scale.x, fadeInAnimCuve.Evaluate(elapsedTime), scale.z);
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		theLaserBeam.localScale = scale;
		// The collider returns a tenth of a second after the beam reaches full size.
		yield return Yielders.Get(0.1f);
		theLaserBeam.GetComponent<Collider>().enabled = true;
		fadingScales.Remove(theLaserBeam);
	}
}
