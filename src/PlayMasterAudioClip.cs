/*
 * Holds music track settings in serializable form so each track's clip index, start time, looping,
 * crossfade and playlist can be set in the Unity inspector.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;

[Serializable]
public class MusicItem
{
  public int clipIndex;
  public float startTime;
  public bool looping;
  public float crossFadeTime;
  public string playlistName = string.Empty;
}

public class PlayMasterAudioClip : MonoBehaviour
{
  public MusicItem[] tracks;
}
