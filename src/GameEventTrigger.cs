/*
 * Serializable trigger: a condition type, its value string and the events attached to it.
 */
using UnityEngine;

[System.Serializable]
public class GameEventTrigger 
{
	public string value;
	public GameTriggerType trigger;
	public GameEvent[] gameEvents;

	[HideInInspector]
	public float triggerValue;
	[HideInInspector]
	public bool triggered;
}
