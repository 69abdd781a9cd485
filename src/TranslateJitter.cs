using UnityEngine;

/// <summary>
/// Also runs in the editor, so the jitter shows in the scene view without playing.
/// </summary>
[ExecuteInEditMode]
public class TranslateJitter : MonoBehaviour 
{
	public float interval = 0.016f;//delay between jitter effect;
	public Vector3 min;
	public Vector3 max;
	private Vector3 pos;
	
	private float t;
	
	private Vector3 originalPos;
	private Transform thisTrans;
	
	// Use this for initialization
	void Start () 
	{
		thisTrans = transform;
		// Offsets are always added to this start position, so the object never drifts away.
		originalPos = thisTrans.localPosition;// cache original value
	}
	
	// Update is called once per frame
	void Update () 
	{
		t += Time.deltaTime;
		
		// Time builds up until the interval passes, so the shake rate does not depend on frame
		// rate; each step can overshoot by up to one frame.
		if( t >= interval )// the effect produces an error of +-deltaTime
		{
			// calculate the jitter position of the effect;
			pos = new Vector3(Random.Range(min.x, max.x), 
			                  Random.Range(min.y, max.y), Random.Range(min.z, max.z));
			
			thisTrans.localPosition = originalPos + pos;
			
			//restart the crono
			t = 0;
		}
	}
}
