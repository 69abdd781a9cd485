/*
 * Creates a UI Text object at start and rewrites it every frame with a randomly generated H:MM:SS
 * time, built from Utils.numberChars.
 */
using UnityEngine;
using UnityEngine.UI;

public class testScript: MonoBehaviour {

	Text text;
	
	void Start () {	
		CreateTextObject();
		
		str = new char[7];
		str[0] = '0';
		str[1] = ':';
		str[2] = '2';
		str[3] = '3';
		str[4] = ':';
		str[5] = '5';
		str[6] = '6';
	}
	
	System.TimeSpan ts;
	
	void Update () {
		// Int32.MaxValue ticks is about 214.7 seconds, so Hours is always 0 and Minutes at most 3.
		ts = new System.TimeSpan(Random.Range(0, System.Int32.MaxValue));
		str[0] = Utils.numberChars[ts.Hours];
		str[2] = Utils.numberChars[ts.Minutes / 10];
		str[3] = Utils.numberChars[ts.Minutes % 10];
		str[5] = Utils.numberChars[ts.Seconds / 10];
		str[6] = Utils.numberChars[ts.Seconds % 10];

		text.text = new string(str);
	}
	
	void CreateTextObject() {
		GameObject textObj = new GameObject("TextObj");
		text = textObj.AddComponent<Text>();
	}

	char[] str;
}
