/*
 * Animates a pigeon flock. On enable each bird walks or pecks from a random point in its clip. For
 * a random 0.1–0.5 s afterwards, Update restores the local positions saved in Awake. When the
 * distance trigger fires, birds take off one at a time at random 0–0.2 s gaps, with a sound on the
 * first.
 */
using UnityEngine;

public class PigeonAnimator : MonoBehaviour {

	public PlayerDistanceTrigger distanceTrigger;
	public Animator[] animatorList;

	public bool isFlyingAway = false;
	public float nextFlightTime = 0f;
	public int animatorIndex = 0;
	public int count = 0;
	public int triggered = 0;
	private bool setPos = false;
	private Vector3[] positions;
	
	
	// Use this for initialization
	void Awake () 
	{
		positions = new Vector3[animatorList.Length];
		for (int i = 0; i < animatorList.Length; i++) 
		{
			positions [i] = animatorList [i].transform.localPosition;
		}
		
		
		if (distanceTrigger == null) {
			distanceTrigger = GetComponent<PlayerDistanceTrigger> ();
		}
		distanceTrigger.Triggered += FlyAway;

		count = animatorList.Length;
	}
	
	void OnEnable () 
	{
		isFlyingAway = false;
		for(int i = 0; i < count; i++)
		{
			animatorList[i].SetBool(HashIDs.fly, false);			
			// Integer Range excludes its maximum, so this is 0 or 1, a coin flip.
			if(Random.Range(0,2) == 1)
				animatorList[i].Play(HashIDs.navPeck, 0, Random.Range(0f, 1f));
			else
				animatorList[i].Play(HashIDs.navWalk, 0, Random.Range(0f, 1f));
		}
		
		setPos = true;
		
		Invoke("TurnOfSetPos", Random.Range(0.1f, 0.5f));
		
		distanceTrigger.StartChecking();
	}
	
	private void TurnOfSetPos () 
	{
		setPos = false;
	}
	
	void Update()
	{	
		if (isFlyingAway) 
		{
			if(Time.time > nextFlightTime)
			{
				if(triggered == 0)
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("pigeons", transform, 1f, Random.Range(0.8f, 1.2f));
				
				// Wraps the index, so with count 5 and a start of 3 the order is 3, 4, 0, 1, 2.
				if(animatorIndex >= count)
					animatorIndex = 0;
				animatorList[animatorIndex].SetBool(HashIDs.fly, true);
				animatorIndex++;
				triggered++;
				nextFlightTime = Time.time + Random.Range(0f, 0.2f);
			}
			// Flying ends once every bird has been launched once.
			if(triggered >= count)
				isFlyingAway = false;
		} 
		else
		{	
			if(setPos)
			{
				for (int i = 0; i < count; i++) 
				{
					animatorList [i].transform.localPosition = positions [i];
				}
			}
		}
	}
	
	private void FlyAway () 
	{
		isFlyingAway = true;
		nextFlightTime = 0f;
		triggered = 0;
		// Returns 0 to count-1.
		animatorIndex = Random.Range(0, count);	// Choose random pigeon to fly away first
	}
}
