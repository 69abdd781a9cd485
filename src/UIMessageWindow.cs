using UnityEngine;

/// <summary>
/// Empty component; it only marks the object it sits on.
/// </summary>
public class UIMessageWindow : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
