/*
 * Hides the initiallyDisabled objects every time it is enabled. When the player distance trigger
 * fires, it plays the attached animation and an optional 3D sound at this transform.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(PlayerDistanceTrigger))]
[RequireComponent(typeof(Animation))]
public class SinkHole : MonoBehaviour {
	
	public PlayerDistanceTrigger playerDistanceTrigger;

	public GameObject[] initiallyDisabled;
	
    public string soundName;
	
	Animation anim;

	private void Start() 
	{
		anim = GetComponent<Animation>();
		
		// The handler is subscribed in Start rather than OnEnable, so re-enabling the object does
		// not add more handlers.
		playerDistanceTrigger.Triggered += () => 
		{
			this.PlayAnimation();
	    };
	}
	
	void OnEnable(){
		for(int i = 0; i < initiallyDisabled.Length; i++)
		{
			initiallyDisabled[i].SetActive(false);
		}
	}
	
	private void PlayAnimation(){
		anim.Play();

        if (!string.IsNullOrEmpty(soundName))
        {
            // The last argument varies between 0.8 and 1.2 on each play.
            MasterAudio.PlaySound3DAtTransform(soundName, transform, 1f, UnityEngine.Random.Range(0.8f, 1.2f));
        }
	}
}
