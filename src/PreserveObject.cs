using UnityEngine;

/// <summary>
/// Keeps its game object alive across scene loads, so anything attached to it survives level
/// changes.
/// </summary>
public class PreserveObject : MonoBehaviour {

	// Use this for initialization
	void Awake ()
	{
		DontDestroyOnLoad(gameObject);
	}
}
