/*
 * Builds a list of language toggles by cloning a template for each active row in Languages,
 * filling in a flag sprite and a label. The languages list, indexed in query order, is shared by
 * the handler and SetLanguage. A change is recorded by the toggle handler and acted on in the next
 * Update through a confirmation dialog.
 */
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.UI;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class UILanguageItem
{
	public string code;
	public string language;
	public Toggle toggleItem;
}

public class LanguageList : MonoBehaviour 
{
	public Transform template;
	private int currentIndex;
	List<UILanguageItem> languages = new List<UILanguageItem>();
	private int selectedIndex = -1;

	void Start()
	{
		Populate();
		// The template is hidden only after cloning, so the clones, which copy its active state,
		// stay visible.
		template.gameObject.SetActive(false);
	}

	void Update()
	{
		if (selectedIndex != -1) 
		{
			SetLanguage(selectedIndex);
			selectedIndex = -1;
		}
	}

	void Populate()
	{
		var currentLanguage = PlayerPrefs.GetString("systemLanguage", "en");
		var sprites = Resources.LoadAll<Sprite>("UI/flags");
		var conn = SqlUtils.OpenDB ();
		var reader = conn.ExecuteQuery ("SELECT Code, Label FROM Languages WHERE Active = 1");
		var index = 0;
		while (reader.Read ()) 
		{
			var code = reader.GetString(0);
			var label = reader.GetString(1);
			var itemTransform = Instantiate(template, template.parent);
			itemTransform.GetChild(0).GetComponent<Image>().sprite = GetSpriteByName(sprites, code);
			itemTransform.GetChild(1).GetComponent<Text>().text = label;
			var toggleItem = itemTransform.GetComponent<Toggle>();
			var item = new UILanguageItem();
			item.code = code;
			item.language = label;
			item.toggleItem = toggleItem;
			languages.Add(item);
			if (currentLanguage == code) 
			{
				toggleItem.isOn = true;
				currentIndex = index;
			}
			toggleItem.onValueChanged.AddListener(OnValueChangedHandler);
			index++;
		}
		reader.Close();
		reader = null;
	}
	
	/// <summary>
	/// Cuts the code at its first hyphen before matching a sprite name, so "pt-BR" matches "pt"; it
	/// returns null when nothing matches.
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

	/// <summary>
	/// Fires for toggles turning off as well as on, so it ignores isOn and scans for the first
	/// toggle that is on. A selection is queued only when that toggle is not the current one.
	/// </summary>
	public void OnValueChangedHandler(bool isOn)
	{
		for (var l = 0; l < languages.Count; l++) 
		{
			if (languages[l].toggleItem.isOn) 
			{
				if (currentIndex != l) 
				{
					selectedIndex = l;
				}
				return;
			}
		}
	}

	public void SetLanguage(int index)
	{
		DialogWindowManager.Open(string.Format(GameStrings.Get("LANGUAGESWITCH"), languages[index].language), new DialogWindowResult[2]{DialogWindowResult.YES,DialogWindowResult.NO}, null, false, r =>
			{
				if (r == DialogWindowResult.YES)
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log("Setting language to: " + languages[index].language);
					}

					PlayerPrefs.SetString("systemLanguage", languages[index].code);
					Singlet<GameState>.Instance.ResetGame();
				}
				else
				{
					// On decline the current language's toggle is switched back on.
					languages[currentIndex].toggleItem.isOn = true;
				}
			});
	}
	
	public string FormatForDisplay(string text, bool preserveAcronyms = false)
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
