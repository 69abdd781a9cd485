using UnityEngine;

public class Demo2 : MonoBehaviour
{
	/// <summary>
	/// Immediate-mode GUI: the label is drawn again on every GUI event.
	/// </summary>
	void OnGUI()
	{
		//Label to indicate we are in the second scene.
		GUI.Label( new Rect( 5, 5, 200, 22 ), "Hello scene 2" );
	}
}
