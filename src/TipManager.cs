/*
 * Picks one tip from the Tips table that suits the player's language and progress, shows it in
 * this object's Text and stores its ID so the next pick skips it. One StringBuilder first holds a
 * COUNT query. Its SELECT prefix is then swapped for a column list, so both queries use the same
 * filters.
 */
using UnityEngine;
using UnityEngine.UI;
using Mono.Data.Sqlite;
using System.Data;
using System.Text;

public class TipManager : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{

		StringBuilder sb = new StringBuilder();
		// A language code other than "en" becomes a column suffix. For example, "pt-BR" becomes
		// "_pt_BR", so the tip is read from column Tip_pt_BR. English reads plain Tip.
		string systemLanguage = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");
		if (systemLanguage == "en") {
			systemLanguage = string.Empty;
		} else {
			systemLanguage = "_" + systemLanguage.Replace('-', '_');
		}

		int lastTipID = PreviewLabs.PlayerPrefs.GetInt("lastTipID", 0);

		string sql = "SELECT COUNT(TipID) ";
		sb.Append(sql);
		sb.Append(" FROM Tips")
			.Append(" WHERE TipID != ").Append(lastTipID)
			.Append(" AND TipActive = 1 AND TipMinLevelID <= ").Append((int)Singlet<GameState>.Instance.highestCompletedLevelID)
			.Append(" AND TipMinCharLevel <= ").Append(Singlet<GameState>.Instance.characterLevel)
			.Append(" ORDER BY TipMinLevelID DESC");

		SQLite db = SqlUtils.OpenDB();
		int count = db.ExecuteScalar(sb.ToString());

        if (Debug.isDebugBuild)
        {
		    Debug.Log("Tip Count: " + count);
        }

		if (count != 0) {
			// Removes exactly the COUNT prefix and leaves " FROM Tips ...". The three inserts at
			// index 0 run in reverse order and give "SELECT TipID, Tip<suffix>, TipMinLevelID,
			// TipMinCharLevel  FROM ...".
			sb.Remove(0, sql.Length);
			sb.Insert(0, ", TipMinLevelID, TipMinCharLevel ");
			sb.Insert(0, systemLanguage);
			sb.Insert(0, "SELECT TipID, Tip");
			
			SqliteDataReader reader = db.ExecuteQuery(sb.ToString());
			
			int currentIndex = 0;
			// Random.Range with ints leaves out the upper bound, so the random index is 0 to
			// count-1. A row is chosen if it is the first row (highest TipMinLevelID) and matches
			// the active level, if the player is levelling up and its TipMinCharLevel equals their
			// level, or if it sits at the random index.
			int randomID = UnityEngine.Random.Range(0, count);
			while (reader.Read()) {
				if ((currentIndex == 0 && reader.GetInt32(2) == Singlet<GameState>.Instance.activeLevelID) ||
					(Singlet<GameState>.Instance.levelingUp && reader.GetInt32(3) == Singlet<GameState>.Instance.characterLevel) ||
					currentIndex == randomID) 
				{
					// The saved ID is left out of both queries the next time Start runs.
					PreviewLabs.PlayerPrefs.SetInt("lastTipID", reader.GetInt32(0));
					GetComponent<Text>().text = reader.GetString(1);
					break;
				}
				currentIndex++;
			}
			
			reader.Close();
			reader = null;
		} else {
			GetComponent<Text>().text = "";
		}
	}
}
