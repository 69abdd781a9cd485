/*
 * Downloads a texture on a temporary GameObject made by Create, passes it to OnLoad, or null on
 * error, then destroys that object.
 */
using UnityEngine;
using System.Collections;

public class WWWTextureLoader : MonoBehaviour
{
	/// <summary>
	/// The empty default handler lets OnLoad be invoked with no subscribers.
	/// </summary>
	public event System.Action<Texture2D> OnLoad = (a) => { };

	string _url;

	public static WWWTextureLoader Create()
	{
		return new GameObject ("WWWTextureLoader").AddComponent<WWWTextureLoader> ();
	}

	public void LoadTexture(string url) 
	{
		_url = url;
		StartCoroutine (LoadCoroutin ());
	}

	IEnumerator LoadCoroutin() 
	{
		var www = new WWW(_url);
		yield return www;

		if (www.error == null) {
			OnLoad (www.texture);
		} else {
			OnLoad(null);
		}
		Destroy(this.gameObject);
	}
}
