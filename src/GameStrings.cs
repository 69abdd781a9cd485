using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public class GameStrings {
	static Dictionary<string, string> strings = new Dictionary<string, string>();
	public static string currentLanguage { get; private set; }
	
	static GameStrings() {
		strings = new Dictionary<string, string>();
		Refresh();
	}

	public static void Refresh()
	{
		// Cleared first because Add below throws on a duplicate key.
		strings.Clear();

		// find the locale language
		currentLanguage = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");

		SQLite conn = SqlUtils.OpenDB();

		// the language is used as a column name, so only allow plain identifiers
		string column = currentLanguage.Replace("-", "_");
		// Anything outside plain identifiers falls back to the "en" column, e.g. "zh-Hans" becomes
		// "zh_Hans" and passes, "fr;x" does not.
		if (!Regex.IsMatch(column, "^[A-Za-z0-9_]+$")) {
			column = "en";
		}

		SqliteDataReader reader = conn.ExecuteQuery("SELECT key, " + column + " FROM Strings ORDER BY key");

		while (reader.Read())
		{
			// Stored text holds a literal backslash-n, turned into a real line break here; a
			// duplicate key in the table throws.
			strings.Add(reader.GetString(0), reader.GetString(1).Replace("\\n", System.Environment.NewLine));
		}
		
		// Always close the reader when done
		reader.Close();
		reader = null;
	}

	/// <summary>
	/// Unknown keys yield an empty string rather than null, so callers can test with IsNullOrEmpty.
	/// </summary>
	public static string Get(string key) {
		string value;
		if (strings.TryGetValue(key, out value)) {
			return value;
		}
			
		return string.Empty;
	}
}
