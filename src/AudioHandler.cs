/*
 * Component holding one audio clip and a dictionary of audio sources keyed by a string name.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioHandler : MonoBehaviour {

	public AudioClip audioClip;
	
	public Dictionary<string, AudioSource> audioBank = new Dictionary<string, AudioSource>();
	
	void Start () 
	{
		
	}
	
	public void Play(string name = null)
	{
		if(name == null)
		{
		
		}
	}
}
