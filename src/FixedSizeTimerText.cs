/*
 * Shows a time as an eight-character readout by overwriting characters in one preallocated
 * StringBuilder instead of building new strings. Awake fills the builder, and OnEnable hands the
 * builder's internal string to the Text through reflection. Display rewrites the digits and flips
 * the colour so the Text redraws.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Reflection;

public class FixedSizeTimerText : MonoBehaviour {

	public Text text;
	private StringBuilder sb;
	private FieldInfo sbField;
	private int capacity = 8;
	private float lastValue;
	private bool toggle;
	private Color origColor;
	private Color altColor;

	void Awake()
	{
		sb = new System.Text.StringBuilder(capacity);
		sbField = typeof(StringBuilder).GetField("_str",BindingFlags.Instance | BindingFlags.NonPublic);
		for (int i = 0; i < capacity; i++)
		{
			sb.Append(Utils.numberChars[10]);
		}
		
		// Positions 2 and 5 hold the separator, and digits go in 0-1, 3-4 and 6-7.
		sb[2] = Utils.numberChars[11];
		sb[5] = Utils.numberChars[11];

		origColor = text.color;
		altColor = origColor;
		// This barely visible colour change is alternated in UpdateText so that the Text redraws
		// after its digits change in place.
		altColor.r -= 0.001f;
	}
	
	void OnEnable()
	{
		text.text = sbField.GetValue(sb) as string;
	}

	public void Display(float time)
	{
		if(Mathf.Abs(time - lastValue) >= 1.0f )
		{
			System.TimeSpan span = new System.TimeSpan((long)time);
			// Below ten hours, the tens place shows the index-10 filler character, as set in
			// Awake.
			if(span.Hours > 9)
			{
				sb[0] = Utils.numberChars[span.Hours/10];
			} else
			{
				sb[0] = Utils.numberChars[10];
			}
			sb[1] = Utils.numberChars[span.Hours % 10];
			
			sb[3] = Utils.numberChars[span.Minutes/10];
			sb[4] = Utils.numberChars[span.Minutes%10];
			
			sb[6] = Utils.numberChars[span.Seconds/10];
			sb[7] = Utils.numberChars[span.Seconds%10];
			
			
			lastValue = time;
			
			UpdateText();
		}
	}

	void UpdateText()
	{
		if(toggle)
		{
			text.color = altColor;
		} else
		{
			text.color = origColor;
		}
		toggle = !toggle;
	}

	public void Hide()
	{
		text.enabled = false;
	}

	public void Show()
	{
		text.enabled = true;
	}

}
