/*
 * Fills a UI Text or a TextMesh on the same object with the localized string for key and applies
 * the font of fontGroup. OnEnable reads the stored language and refreshes only when it differs
 * from the last one applied. RefreshFont runs before RefreshText because it sets the exclude flag
 * that RefreshText uses to pick the casing culture. SetTextValue writes the result and notifies
 * OnTextValueSet.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedString : MonoBehaviour
{
	public enum CaseType
	{
		None,
		Lower,
		Upper,
		FirstUpper,
		Title
	}

	public string key;
	public string fontGroup;
	public CaseType setCaseTo;
	public bool useFontMaterial;
	public string[] excludeLanguages;

	Text text;
	TextMesh textMesh;

	string currentFontGroup;

	public Action<string> OnTextValueSet;

	string currentLanguage;
	bool exclude = false;

	void Awake()
	{
		text = GetComponent<Text>();

		// Text takes priority when both components exist; TextMesh is looked up only when there is
		// no Text.
		if (text == null)
		{
			textMesh = GetComponent<TextMesh>();
		} 
	}

	void OnEnable()
	{
		string lang = PreviewLabs.PlayerPrefs.GetString("systemLanguage", "en");

		// An empty stored language always forces a refresh.
		if (string.IsNullOrEmpty(lang) || currentLanguage != lang)
		{
			// set localized font (per the current text it contains is from)
			RefreshFont(lang);

			// set localized text then
			RefreshText();

			currentLanguage = lang;
		}
	}

	public void RefreshFont(string language = "en")
	{
		exclude = false;
		if (excludeLanguages != null) {
			for(int i = 0; i < excludeLanguages.Length; ++i) {
				if (excludeLanguages[i] == language) {
					exclude = true;
					break;
				}
			}
		}

		// Excluded languages keep the component's own font. currentFontGroup stops a group from
		// being applied twice, which matters because font size is multiplied on each pass: 20 with
		// multiplier 1.2 becomes 24, and would become 29 on a second pass.
		if (!exclude && fontGroup != null && currentFontGroup != fontGroup)
		{
			if (text != null)
			{
				LanguageFont font = Singlet<GameFonts>.Instance.Get(fontGroup);

				if (font != null)
				{
					if (font.font != null)
					{
						text.font = font.font;

						if (useFontMaterial) {
							text.material = font.font.material;
						}
					}

					text.fontStyle = font.fontStyle;

					text.fontSize = Mathf.RoundToInt(text.fontSize * font.sizeMultiplier);

					// A non-zero spacing offset adds or re-enables a LetterSpacing component; a
					// zero offset leaves any existing one as it is.
					if (font.spacingOffset != 0)
					{
						var letterSpacing = text.GetComponent<LetterSpacing>();

						if (letterSpacing == null)
						{
							letterSpacing = text.gameObject.AddComponent<LetterSpacing>();
						}
						else
						{
							letterSpacing.enabled = true;
						}

						letterSpacing.spacing = font.spacingOffset;
					}
				}

				currentFontGroup = fontGroup;
			}
			else if (textMesh != null)
			{
				LanguageFont font = Singlet<GameFonts>.Instance.Get(fontGroup);

				if (font != null)
				{
					if (font.font != null)
					{
						textMesh.font = font.font;

						textMesh.GetComponent<Renderer>().sharedMaterial = font.font.material;
					}

					textMesh.fontStyle = font.fontStyle;

					textMesh.fontSize = Mathf.RoundToInt(textMesh.fontSize * font.sizeMultiplier);
				}

				currentFontGroup = fontGroup;
			}
		}
	}

	public void RefreshText()
	{
		// An empty key or a missing string (GameStrings returns empty) leaves the current text
		// unchanged.
		if (!string.IsNullOrEmpty(key))
		{
			string str = GameStrings.Get(key);

			if (!string.IsNullOrEmpty(str))
			{
				if (setCaseTo != CaseType.None)
				{
					CultureInfo culture;

					// Excluded languages use English casing rules instead of the current culture.
					if (exclude) {
						culture = CultureInfo.GetCultureInfo("en");
					} else {
						culture = CultureInfo.CurrentCulture;
					}
					
					TextInfo ti = culture.TextInfo;

					switch (setCaseTo)
					{
						case CaseType.Lower:
							SetTextValue(ti.ToLower(str));
							break;
						case CaseType.Upper:
							SetTextValue(ti.ToUpper(str));
							break;
						case CaseType.FirstUpper:
							char[] chars = str.ToCharArray();
							int i = 0;
							// Capitalizes only the first non-space character: "  hello world"
							// becomes "  Hello world".
							while (chars[i] == ' ') {
								++i;
							}
							chars[i] = ti.ToUpper(chars[i]);
							SetTextValue(new string(chars));
							break;
						case CaseType.Title:
							SetTextValue(ti.ToTitleCase(str));
							break;
					}
				}
				else
				{
					SetTextValue(str);
				}
			}
		}
	}

	void SetTextValue(string str)
	{
		if (text != null)
		{
			text.text = str;
		}
		else if (textMesh != null)
		{
			textMesh.text = str;
		}

		if (OnTextValueSet != null)
		{
			OnTextValueSet(str);
		}
	}

	string GetTextValue()
	{
		if (text != null)
		{
			return text.text;
		}
		else if (textMesh != null)
		{
			return textMesh.text;
		}

		// Null when the object has neither component.
		return null;
	}
}
