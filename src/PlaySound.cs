using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AudioClipGroup{
	public string groupName;
	public List<AudioClip> clips = new List<AudioClip>();
}

/// <summary>
/// Plays one-shot clips from named groups; when no AudioSource is found, a child object carrying
/// one is created.
/// </summary>
public class PlaySound : MonoBehaviour {

	public AudioSource audioSource;
	public List<AudioClipGroup> audioClips = new List<AudioClipGroup>();

	int playIndex;

	
	protected virtual void Start () {
		if (audioSource == null)
			audioSource = GetComponent<AudioSource>();
		
		if(audioSource == null)	{
			audioSource = new GameObject("audioSourceGo").AddComponent<AudioSource>();
			audioSource.transform.parent = transform;
		}
	}



	public virtual void Play(string groupName, string audioClipName, float volume = 1f){
		foreach (AudioClipGroup audioClipGroup in audioClips) {
			// The first group with the name is searched for the clip; a missing name does nothing.
			if(audioClipGroup.groupName == groupName){
				foreach (AudioClip audioClip in audioClipGroup.clips) {
					if(audioClip.name == audioClipName){
						Play(audioClip, volume);
						return;
					}
				}
			} 
		}
	}

	public virtual void Play(string groupName, int audioClipIndex, float volume = 1f){
		foreach (AudioClipGroup audioClipGroup in audioClips) {
			// Groups too short for the index are skipped, so a later group with the same name can
			// supply the clip.
			if(audioClipGroup.groupName == groupName && audioClipGroup.clips.Count > audioClipIndex)
			{
				Play(audioClipGroup.clips[audioClipIndex], volume);
				return;
			}
		}
	}

	/// <summary>
	/// Plays the random audio clip.
	/// </summary>
	public virtual void PlayRandom(string groupName, float volume = 1f){
		foreach (AudioClipGroup audioClipGroup in audioClips) {
			if(audioClipGroup.groupName == groupName){
				// An empty matching group throws here, because Random.Range(0, 0) returns 0.
				Play(audioClipGroup.clips[Random.Range(0, audioClipGroup.clips.Count)], volume);
				return;
			}
		}
	}

	/// <summary>
	/// Plays the random audio clip at a random pitch.
	/// </summary>
	public virtual void PlayRandomPitch(string groupName, float volume = 1f){
		foreach (AudioClipGroup audioClipGroup in audioClips) {
			if(audioClipGroup.groupName == groupName){
				
				//choose a random pitch
				audioSource.pitch = Random.Range(1f, 3f);
				
				//then just play a random sound
				Play(audioClipGroup.clips[Random.Range(0, audioClipGroup.clips.Count)], volume);
				return;
			}
		}

	}



	/// <summary>
	/// Loop through a List of audio clips and play them in order
	/// </summary>
	public virtual void PlaySequence(string groupName, bool playInReverse = false, float volume = 1f){
		foreach (AudioClipGroup audioClipGroup in audioClips) {
			if(audioClipGroup.groupName == groupName){	
				// playIndex is shared by all groups, so switching to a shorter group restarts it
				// from the first clip.
				if (playIndex >= audioClipGroup.clips.Count)
					playIndex = 0;
				Play(audioClipGroup.clips[playIndex], volume);

				if(playInReverse){
					if(playIndex <= 0)
						playIndex = audioClipGroup.clips.Count -1;
					else
						playIndex--;
				}
				else{
					// Forward order wraps to 0 after the last clip; reverse order wraps from 0 to
					// the last.
					if (playIndex >= audioClipGroup.clips.Count -1)
						playIndex = 0;
					else
						playIndex++;
				}
				return;
			}
		}

	}


	/// <summary>
	/// Plays the specific audio clip one shot.
	/// </summary>
	public virtual void Play (AudioClip audioClip, float volume = 1) {

		audioSource.PlayOneShot (audioClip, volume);

	}

	public virtual bool IsPlaying(){
		return audioSource.isPlaying;
	}
}
