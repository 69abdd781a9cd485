/*
 * A debug-only language picker. It builds one button for each row of the Languages table, with the
 * current language greyed out. Confirming a choice stores it under debugLanguage, destroys several
 * singleton objects and reloads the first scene.
 */
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class LanguageButtons : MonoBehaviour 
{
	public GameObject buttonTemplate;
	
	void Start()
	{
		// In non-debug builds the picker hides itself and builds no buttons.
		if (!Debug.isDebugBuild) 
		{
			gameObject.SetActive (false);
			return;
		}
		var currentLanguage = PlayerPrefs.GetString("systemLanguage", "en");
		var conn = SqlUtils.OpenDB ();
		// The query has no Active filter, so inactive languages get buttons too.
		var reader = conn.ExecuteQuery ("SELECT Code, Language FROM Languages");
		while (reader.Read()) 
		{
			// Declared inside the loop, so each click lambda captures its own code rather than the
			// last one read.
			var languageCode = reader.GetString(0);
			var go = Instantiate(buttonTemplate) ;
			var text = go.GetComponentInChildren<Text>() ;
			var button = go.GetComponent<Button>() ;
			
			go.transform.SetParent (transform, false);
			text.text = reader.GetString(1);

			if (languageCode == currentLanguage) 
			{
				go.GetComponent<Image>().color = new Color(0.75f, 0.75f, 0.75f);
				button.interactable = false;
			}
			else
			{
				if (Debug.isDebugBuild) {
					Debug.Log("Button: " + languageCode + " - label: " + text.text);
				}

				button.onClick.AddListener( () => { SetLanguage(languageCode); } );
			}
		}
		reader.Close();
		reader = null;

		// The template button stays in the scene; its click passes an empty string, so
		// debugLanguage is stored as empty.
		var systemButton = buttonTemplate.GetComponent<Button>(); 
		systemButton.onClick.AddListener( () => { SetLanguage(string.Empty); });
	}
	
	public void SetLanguage(string language = "")
	{
		DialogWindowManager.Open("Switch to " + language + "?", new DialogWindowResult[2]{DialogWindowResult.YES,DialogWindowResult.NO}, null, true, r =>
			{
				if(r == DialogWindowResult.YES)
				{
					if(Debug.isDebugBuild) {
						Debug.Log("Setting Debug language to: " + language);
					}
					PlayerPrefs.SetString("debugLanguage", language);

					if (Singlet<AdsManager>.IsReady()) {
						Destroy(Singlet<AdsManager>.Instance.gameObject);
					}

					if (Singlet<UpdateManager>.IsReady()) {
						Destroy(Singlet<UpdateManager>.Instance.gameObject);
					}

					if (Singlet<LoadingScreen>.IsReady()) {
						Destroy(Singlet<LoadingScreen>.Instance.gameObject);
					}
					SceneManager.LoadScene(0);	
				}
			});
	}
}
