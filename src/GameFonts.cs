/*
 * Loads per-language font settings from a SQLite table into a persistent singleton, keyed by font
 * group name. Refresh starts LoadFonts unless a load is already running. LoadFonts reads the
 * language from PreviewLabs PlayerPrefs (default "en") and queries active fonts for it. It
 * resolves each font from Resources, or else from a cached asset bundle, then raises
 * OnLoadingComplete. Get and the array accessors read the dictionary filled this way.
 */
using UnityEngine;
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Mono.Data.Sqlite;

// get the all the fonts for the game
public class LanguageFont {
	public string groupName;
	public Font font;
	public FontStyle fontStyle;
	public float sizeMultiplier = 1f;
	public int spacingOffset;
	public string language;
}

public class GameFonts : Singlet<GameFonts> {
	public string defaultGroupName = "screen";
	public string defaultFontName = "Subaccuz-Light";
	/// <summary>
	/// Stops Refresh from starting a second coroutine and is cleared only at the end of LoadFonts.
	/// </summary>
	private bool loadingFonts = false;
	public bool isLoadingFonts {
		get { return loadingFonts; }
	}
	private string language;

	// fonts separated by language
	private Dictionary<string,LanguageFont> fonts = new Dictionary<string, LanguageFont>();

	public Action OnLoadingComplete;

	void Awake () {
		DontDestroyOnLoad(gameObject);
	}

	public void Refresh() {
		if (!loadingFonts) {
			StartCoroutine (LoadFonts ());
		}
	}

	IEnumerator LoadFonts() {
		loadingFonts = true;

		language = PreviewLabs.PlayerPrefs.GetString ("systemLanguage", "en");
		if (Debug.isDebugBuild) {
			Debug.Log ("GameFonts - systemLanguage: " + language);
		}

		// Clearing first keeps fonts from an earlier language out of the results.
		fonts.Clear ();
		SQLite sql = SqlUtils.OpenDB ();
		// Doubling single quotes lets the language sit inside the quoted SQL literal; for example,
		// o'x becomes o''x.
		string safeLanguage = language == null ? null : language.Replace ("'", "''");
		SqliteDataReader reader = sql.ExecuteQuery ("SELECT FontGroup, Font, FontStyle, SizeMultiplier, SpacingOffset, LanguageCode FROM Fonts f LEFT JOIN FontGroups fg ON f.FontGroupID = fg.FontGroupID WHERE FontActive = 1 AND LanguageCode = '" + safeLanguage + "'");
		while (reader.Read ()) {
			LanguageFont f = new LanguageFont ();
			if (!reader.IsDBNull (0)) {
				f.groupName = reader.GetString (0);
			} else {
				f.groupName = defaultGroupName;
			}

			string fontName = null;
			if (!reader.IsDBNull (1)) {
				fontName = reader.GetString (1);
			} else {
				fontName = defaultFontName;
			}
			if (fontName != null) {
				f.font = Resources.Load("Fonts/" + fontName, typeof(Font)) as Font;
				if (f.font == null) {
					if (Debug.isDebugBuild) {
						Debug.Log("GameFonts - fontName: " + fontName);
					}
					AssetBundleInfo fontInfo = Singlet<UpdateManager>.Instance.GetGroupedAssetBundleInfo(fontName);
					if (fontInfo != null && fontInfo.version != 0) {
						if (Debug.isDebugBuild) {
							Debug.Log("GameFonts: " + fontInfo.url + " version: " + fontInfo.version);
						}
						// Only bundle versions already in the cache are loaded; otherwise f.font
						// stays null and nothing is downloaded.
						bool cached = Caching.IsVersionCached (fontInfo.url, fontInfo.version);
						if (cached) {
							// Load and retrieve the AssetBundle
							if (Debug.isDebugBuild) {
								Debug.Log(fontInfo.url + " version " + fontInfo.version + " is cached.");
							}
							using (WWW www = WWW.LoadFromCacheOrDownload(fontInfo.url, fontInfo.version)) {
								yield return www;

								// Load objects out of the bundle
								if (string.IsNullOrEmpty(www.error)) {
									AssetBundle bundle = www.assetBundle;
									if (bundle != null) {
										f.font = bundle.LoadAsset<Font>(fontName);
										// Unload(false) releases the bundle but keeps the Font
										// just loaded from it.
										bundle.Unload(false);
									}
								}
								else {
									if (Debug.isDebugBuild) {
										Debug.Log(www.error);
									}
									// Leaves the whole row loop, so this row and all later rows
									// are skipped, yet the reader is still closed and completion
									// is still raised.
									break;
								}
							}
						}
					}
				}
			}

			if (!reader.IsDBNull (2)) {
				f.fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), reader.GetString (2));
			}
			f.sizeMultiplier = reader.GetFloat(3);
			f.spacingOffset = reader.GetInt32(4);
			if (!reader.IsDBNull(5)) {
				f.language = reader.GetString(5);
			}
			// Add throws on a repeated group name, so the query must give one row per FontGroup
			// for the language.
			fonts.Add (f.groupName, f);
		}

		reader.Close ();
		reader = null;

		loadingFonts = false;

		if (OnLoadingComplete != null) {
			OnLoadingComplete();
		}
	}

	/// <summary>
	/// A given language is appended straight onto the key; for example, Get("screen", "en") looks
	/// up "screenen".
	/// </summary>
	public LanguageFont Get(string key, string language = null) {
		if (!string.IsNullOrEmpty (language)) {
			key += language;
		}

		LanguageFont f = null;
		if (fonts.TryGetValue (key, out f)) {
			return f;
		}
		return null;
	}

	public LanguageFont[] GetAllFonts() {
		LanguageFont[] list = new LanguageFont[fonts.Count];
		fonts.Values.CopyTo (list, 0);
		return list;
	}

	public string[] GetAllGroups() {
		string[] list = new string[fonts.Count];
		fonts.Keys.CopyTo (list, 0);
		return list;
	}
}
