using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class AppVersionDisplay : MonoBehaviour
{
	public Text text;

	// Use this for initialization
	void Start ()
	{
		// Falls back to a Text on this GameObject when none is assigned; without either, nothing
		// is displayed.
		if (text == null)
		{
			text = GetComponent<Text>();
		}

		if (text != null)
		{
			SQLite sqlDB1 = SqlUtils.OpenDB();
			int userVersion= sqlDB1.ExecuteScalar( "PRAGMA user_version");

			StringBuilder str1 = new StringBuilder ();
			str1.Append (GameStrings.Get ("BUILD"));
			str1.Append (": ");
			str1.Append (BundleVersionInfo.BundleVersion);
			str1.Append (".");
			str1.AppendLine (BundleVersionInfo.BundleVersionCode.ToString ());
			str1.Append (GameStrings.Get ("DATA"));
			str1.Append (": ");
			str1.Append (userVersion.ToString());
			str1.Append (".");
			// GetInt with no default gives 0 when the key is unsaved, so a fresh install shows
			// data version "N.0.0".
			str1.Append (PreviewLabs.PlayerPrefs.GetInt("dbupdatesVersion"));
			str1.Append (".");
			str1.Append (PreviewLabs.PlayerPrefs.GetInt("gameparametersVersion"));

			text.text = str1.ToString ();
		}
	}
}
