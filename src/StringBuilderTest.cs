/*
 * Logs how a StringBuilder, created with its capacity equal to its maximum capacity and then reset
 * to length 0, reports Capacity, Length and its contents as characters are appended again. It also
 * reads its non-public _str field through reflection.
 */
using System.Text;
using UnityEngine;

public class StringBuilderTest : MonoBehaviour
{
	public int           capacity = 32;
	private StringBuilder sb;
	private System.Reflection.FieldInfo sbField;

	void Start() {
		sb = new StringBuilder(capacity, capacity);
		for (int i = 0; i < capacity; i++)
			sb.Append(' ');
		sb.Length = 0;

		Debug.Log("Capacity = " + sb.Capacity + " Length = " + sb.Length + " MaxCapacity = " + sb.MaxCapacity);

		// GetString reads this field and yields null when its value is not a string.
		sbField = typeof(StringBuilder).GetField("_str", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

		for (int i = 0; i < capacity; i++) {
			sb.Append(' ');
			Debug.Log("i: " + i + " Capacity = " + sb.Capacity + " Length = " + sb.Length + " MaxCapacity = " + sb.MaxCapacity + " toString: "+sb.ToString()+" sb string: -"+GetString()+"-  char count: "+GetString().Length);

		}
	}

	string GetString() {
		return sbField.GetValue(sb) as string;
	}

	/// <summary>
	/// Doubles from 1 until it reaches num: 20 gives 32, and any num of 1 or less gives 1.
	/// </summary>
	int ClosestPowerOfTwo(int num) {
		int result = 1;
		while (result < num)
			result *= 2;
		return result;
	}
}
