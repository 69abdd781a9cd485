/*
 * Sets its Text to the lowercased CHARLEVEL string followed by the active level id, once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelDisplay : MonoBehaviour
{
    Text text = null;

    void Start()
	{
		text = GetComponent<Text> ();
		text.text = string.Format("{0} {1}", GameStrings.Get("CHARLEVEL").ToLower(), Singlet<GameState>.Instance.activeLevelID.ToString ());
	}
}
