/*
 * Writes one PreviewLabs player preference, chosen by key, when the component starts, or after
 * delay seconds when delay is positive. Int and Float values are parsed from val, optionally added
 * to the stored value, and capped above by maxValue. String and Bool values are stored as given,
 * and Flush runs after every write.
 */
using UnityEngine;

public class PlayerPrefModifier : MonoBehaviour {
	public enum PlayerPrefModType {
		Set,
		Add
	}

	public enum PlayerPrefType {
		Int,
		Float,
		String,
		Bool
	}

	public PlayerPrefModType modType = PlayerPrefModType.Set;
	public PlayerPrefType valType = PlayerPrefType.Int;

	public string key = string.Empty;
	public string val = string.Empty;
	public float maxValue = 1;
	public float delay = 0;

	void Start () {
		if (delay > 0) {
			// Invoke finds the method by its name string, so renaming SetPlayerPref breaks the
			// delayed path.
			Invoke("SetPlayerPref", delay);
		} else {
			SetPlayerPref();
		}
	}

	public void SetPlayerPref () {
		if (Debug.isDebugBuild) {
			Debug.Log("Setting PlayerPref for "+key+" : " + val);
		}
		if (valType == PlayerPrefType.Int) {
			if (modType == PlayerPrefModType.Add) {
				// The stored value defaults to 0 when missing. For example, stored 3 plus "2" with
				// maxValue 4 gives Min(5, 4) = 4; only an upper bound is applied.
				PreviewLabs.PlayerPrefs.SetInt(key, Mathf.Min(PreviewLabs.PlayerPrefs.GetInt(key, 0)+int.Parse(val), (int)maxValue));
			} else {
				PreviewLabs.PlayerPrefs.SetInt(key, Mathf.Min((int)maxValue,int.Parse(val)));
			}
			
		} else if (valType == PlayerPrefType.String) {
			PreviewLabs.PlayerPrefs.SetString(key, val);
		} else if (valType == PlayerPrefType.Float) {
			if (modType == PlayerPrefModType.Add) {
				PreviewLabs.PlayerPrefs.SetFloat(key, Mathf.Min(float.Parse(val)+PreviewLabs.PlayerPrefs.GetFloat(key, 0),maxValue));
			} else {
				PreviewLabs.PlayerPrefs.SetFloat(key, Mathf.Min(float.Parse(val),maxValue));
			}
		} else if (valType == PlayerPrefType.Bool) {
			// bool.Parse accepts only "true" or "false", ignoring case; any other text throws.
			PreviewLabs.PlayerPrefs.SetBool(key, bool.Parse(val));
		}
		PreviewLabs.PlayerPrefs.Flush ();
	}
}
