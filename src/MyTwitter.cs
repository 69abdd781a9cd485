/*
 * Shares text by opening the Twitter tweet-intent page, with the text URL-escaped as the query.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class MyTwitter : MonoBehaviour
{	
	[DllImport ("__Internal",EntryPoint="TwitterShare")]
	private static extern void TwitterShare(string text);

	public static void Share(string text)
	{
		Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(text));
	}
}
