/*
 * Fills a Dropdown with the active languages from the database, each with a flag sprite.
 * languageCodes runs parallel to the option list, one index apiece. A new selection is recorded by
 * the change handler and acted on in the next Update. Confirming stores systemLanguage and resets
 * the game; declining puts the dropdown back on the current language.
 */
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.UI;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

[RequireComponent(typeof(Dropdown))]
public class LanguageDropdown : MonoBehaviour 
{
	private Dropdown dropdown;
	/// <summary>
	/// Index of the stored language in the options; it stays 0 when no row matches.
	/// </summary>
	private int currentIndex;
	List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
	List<string> languageCodes = new List<string>();
	/// <summary>
	/// -1 means no pending selection.
	/// </summary>
	private int selectedIndex = -1;

	void Start()
	{
		dropdown = GetComponent<Dropdown>();
		if (dropdown != null)
		{
			Populate();
		}
	}

	void Update()
	{
		if (selectedIndex != -1) 
		{
			SetLanguage(languageCodes[selectedIndex]);
			selectedIndex = -1;
		}
	}

	void Populate()
	{
		var currentLanguage = PlayerPrefs.GetString("systemLanguage", "en");
		var sprites = Resources.LoadAll<Sprite>("UI/flags");
		var conn = SqlUtils.OpenDB ();
		var reader = conn.ExecuteQuery ("SELECT Code, Language FROM Languages WHERE Active = 1");
		var index = 0;
		while (reader.Read ()) 
		{
			var code = reader.GetString(0);
			var label = reader.GetString(1);
			Dropdown.OptionData opt = new Dropdown.OptionData(FormatForDropdown(label), GetSpriteByName(sprites, code));

			options.Add(opt);
			languageCodes.Add(code);
			if (currentLanguage == code) 
			{
				currentIndex = index;
			}
			index++;
		}
		reader.Close();
		reader = null;

		dropdown.AddOptions(options);
		dropdown.value = currentIndex;
		dropdown.onValueChanged.AddListener(OnValueChangedHandler);
	}
	
	/// <summary>
	/// Keeps only the part before the first hyphen, so the code "pt-BR" looks for a sprite named
	/// "pt". It returns null when no sprite matches.
	/// </summary>
	Sprite GetSpriteByName(Sprite[] sprites, string spriteName)
	{
		if (spriteName.Contains ("-")) 
		{
			spriteName = spriteName.Substring (0, spriteName.IndexOf ('-'));
		}

		for (var s = 0; s < sprites.Length; s++)
		{
			if(sprites[s].name == spriteName)
			{
				return sprites[s];
			}
		}
		return null;
	}

	public void OnValueChangedHandler(int index)
	{
		if (currentIndex != index) 
		{
			selectedIndex = index;
		}
	}

	public void SetLanguage(string language = "")
	{
		DialogWindowManager.Open("Switch to " + language + "?", new DialogWindowResult[2]{DialogWindowResult.YES,DialogWindowResult.NO}, null, false, r =>
			{
				if(r == DialogWindowResult.YES)
				{
					if(Debug.isDebugBuild) {
						Debug.Log("Setting Debug language to: " + language);
					}

					PlayerPrefs.SetString("systemLanguage", language);
					Singlet<GameState>.Instance.ResetGame();
				}
				else
				{
					// Listeners are removed while the value is reset, so setting it back does not
					// queue another switch through OnValueChangedHandler. Note that
					// RemoveAllListeners also drops any other runtime listeners.
					dropdown.onValueChanged.RemoveAllListeners();
					dropdown.value = currentIndex;
					dropdown.RefreshShownValue();
					dropdown.onValueChanged.AddListener(OnValueChangedHandler);
				}
			});
	}
	
	/// <summary>
	/// Inserts a space before an uppercase letter that follows a lowercase letter. With
	/// preserveAcronyms, it also inserts one before the last capital of a run when a lowercase
	/// letter follows. Example: "USAToday" stays "USAToday" by default but becomes "USA Today" with
	/// preserveAcronyms.
	/// </summary>
	public string FormatForDropdown(string text, bool preserveAcronyms = false)
	{
		if (string.IsNullOrEmpty (text))
		{
			return string.Empty;
		}

		var newText = new System.Text.StringBuilder (text.Length * 2);
		newText.Append (text [0]);

		for (int i = 1; i < text.Length; i++) 
		{
			if (char.IsUpper (text [i])) 
			{
				if ((text [i - 1] != ' ' && !char.IsUpper (text [i - 1])) || 
				    (preserveAcronyms && char.IsUpper (text [i - 1]) && i < text.Length - 1 && !char.IsUpper (text [i + 1]))) 
				{
					newText.Append (' ');
				}
			}
			newText.Append (text [i]);
		}

		return newText.ToString ();
	}
}
