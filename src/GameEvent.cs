/*
 * Serializable event data: a type, an input string and hidden runtime state.
 */
using UnityEngine;

[System.Serializable]
public class GameEvent
{
	public GameEventType type;
	public string inputValue;
	[HideInInspector]
	public Instancable[] inputObject;
	[HideInInspector]
	public bool triggered;
}
