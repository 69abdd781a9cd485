/*
 * Wraps a TextMesh to a maximum width whenever its localized text changes. Start subscribes to the
 * LocalizedString event, which only sets isDirty, and Update then rewraps once on the next frame
 * using maxSize.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextMeshUtil : MonoBehaviour {
	public float maxSize = 1;
	public bool isDirty = false;
	public TextMesh textMesh;
	private Dictionary<char,float> dict = new Dictionary<char,float>();
	public LocalizedString localizedString;
	private Renderer theRenderer;

	void Start() {
		if( textMesh == null ) {
			textMesh = GetComponent<TextMesh>();
		}
		if( textMesh == null ) {
			return;
		}
		if( localizedString == null ) {
			localizedString = GetComponent<LocalizedString>();
		}
		if( localizedString != null ) {
			localizedString.OnTextValueSet += (string r) =>{
				SetDirty();
			};
		}
		theRenderer = GetComponent<Renderer>();
	}

	void Update() {
		if ( isDirty ) {
			FitToWidth( maxSize );
			isDirty = false;
		}
	}

	private void SetDirty() {
		isDirty = true;
	}

	/// <summary>
	/// Does nothing when the rendered text already fits. Otherwise each existing line is wrapped on
	/// its own and followed by a newline, so the result ends with one extra newline.
	/// </summary>
	public void FitToWidth(float wantedWidth) {
		float total = textMesh.GetComponent<Renderer>().bounds.size.x;
		if (total <= wantedWidth) 
			return;
		string origText = textMesh.text;
		textMesh.text = string.Empty;
		string[] lines = origText.Split(new char[]{'\n'});
		foreach (string line in lines) {
			textMesh.text += WrapLine (line, wantedWidth);
			textMesh.text += "\n";
		}
	}
	/// <summary>
	/// Measures each character by rendering it alone, caches the width and then restores the text.
	/// A space or the last character closes the word being built. Every later word keeps its
	/// leading space, so a word that would reach w has that space turned into a newline. With w 10,
	/// where "ab" measures 6 and " cd" measures 5, the result is ab, a newline, then cd.
	/// </summary>
	private string WrapLine(string s, float w) {
		if (w == 0 || s.Length <= 0)
			return s;
		char[] chars = s.ToCharArray();
		float measure = 0;
		float charWidth = 0;
		float lineWidth = 0;
		string word = string.Empty;
		string result = string.Empty;
		string backup = textMesh.text;
		for (int i = 0; i < chars.Length; ++i) {
			char tmp = chars [i];
			if (dict.ContainsKey(tmp)) {
				charWidth = dict[tmp];
			} else {
				textMesh.text = string.Empty + tmp;
				charWidth = theRenderer.bounds.size.x;
				dict.Add (tmp, charWidth);
			}	

			if ((tmp == ' ') || (i == (chars.Length - 1))) {
				if(tmp != ' ') {
					word += tmp.ToString();
					measure += charWidth;
				}
				if ((lineWidth + measure) < w) {
					lineWidth += measure;
					result += word;
				} else {
					lineWidth = measure;
					result += word.Replace(" ", "\n"); 
				}
				word = string.Empty;
				measure = 0;
			}
			word += tmp.ToString ();
			measure += charWidth;

		}
		textMesh.text = backup;
		return result;
	}
}
