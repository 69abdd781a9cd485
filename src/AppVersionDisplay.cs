/*
 * Shows version information in a UI Text when the object starts, using the assigned Text or else
 * one on the same GameObject. The first line holds the build version and code; the second holds
 * the database's user_version followed by two saved update counters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class AppVersionDisplay : MonoBehaviour
{
	public Text text;

	// Use this for initialization
	void Start ()
	{
		if (text == null)
		{
			text = GetComponent<Text>();
		}

		// If no Text was found, the database is not opened.
		if (text != null)
		{
			SQLite db = SqlUtils.OpenDB();
			int userVersion= db.ExecuteScalar( "PRAGMA user_version");

			StringBuilder versionText = new StringBuilder ();
			versionText.Append (GameStrings.Get ("BUILD"));
			versionText.Append (": ");
			versionText.Append (BundleVersionInfo.BundleVersion);
			versionText.Append (".");
			// AppendLine ends the build line, so the data values appear on the second line.
			versionText.AppendLine (BundleVersionInfo.BundleVersionCode.ToString ());
			versionText.Append (GameStrings.Get ("DATA"));
			versionText.Append (": ");
			versionText.Append (userVersion.ToString());
			versionText.Append (".");
			versionText.Append (PreviewLabs.PlayerPrefs.GetInt("dbupdatesVersion"));
			versionText.Append (".");
			versionText.Append (PreviewLabs.PlayerPrefs.GetInt("gameparametersVersion"));

			text.text = versionText.ToString ();
		}
	}
}
