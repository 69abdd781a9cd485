/*
 * Every interval seconds, sets the local scale to the starting scale times a random factor. The
 * factor is drawn per axis, or as one shared value when uniform is set. This also runs in the
 * editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleJitter : MonoBehaviour {
	public Vector3 min = Vector3.one;
	public Vector3 max = Vector3.one;
	public float interval = 0.016f;
	public bool uniform;

	private Vector3 scale;
	private float t;
	private	Vector3	originalScale;
	private Transform thisTrans;
	private float uniMin;
	private float uniMax;

	void Start(){
		thisTrans = transform;
		originalScale = thisTrans.localScale;

		// Uniform mode uses the smallest min component and the largest max component. For example,
		// min (0.9, 1, 1) and max (1.1, 1.2, 1) give a range of 0.9 to 1.2.
		if(uniform){
			uniMin = Mathf.Min(min.x, min.y, min.z);
			uniMax = Mathf.Max(max.x, max.y, max.z);
		}
	}

	void Update(){
		t += Time.deltaTime;

		if(t >= interval){
			if(uniform){
				float random = Random.Range(uniMin,uniMax);
				scale = new Vector3(random, random, random);
			}else{
				scale = new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
			}
			// Scaling from originalScale instead of the current scale keeps the jitter from
			// compounding.
			thisTrans.localScale = Vector3.Scale(originalScale, scale);
			t = 0;
		}
	}
}
