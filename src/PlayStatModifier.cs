/*
 * Changes one field of the GameState singleton's playStats object, chosen by name at run time
 * through reflection. ModifyPlayStat looks the field up, then branches on its declared type. It
 * parses the string value into that type and then sets, adds or subtracts it according to
 * operation. If value does not parse, the field is left unchanged. The field name must match a
 * public field of playStats, or the lookup yields nothing and ModifyPlayStat cannot go on.
 */
using UnityEngine;
using System.Reflection;

public class PlayStatModifier : MonoBehaviour {
	public enum PlayStatModifierType {
		None,
		Add,
		Subtract,
		Set
	}
	public string field;
	public string value;
	/// <summary>
	/// With None, no numeric branch writes anything; only a bool field is still set.
	/// </summary>
	public PlayStatModifierType operation = PlayStatModifierType.None;

	void Start () {
	}

	void ModifyPlayStat() {
		// GetField with just a name finds only public fields.
		FieldInfo fieldInfo = Singlet<GameState>.Instance.playStats.GetType().GetField (field);
		// Bool fields take the parsed value directly, whatever operation holds.
		if (fieldInfo.FieldType == typeof(bool)) {
			bool newVal = false;
			if (bool.TryParse(value, out newVal)) {
				fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, newVal);
			}
		} else if (fieldInfo.FieldType == typeof(float)) {
			float newVal = 0;
			if (float.TryParse(value, out newVal)) {
				if (operation == PlayStatModifierType.Set) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, newVal);
				} else if (operation == PlayStatModifierType.Add) {
					// Add and Subtract read the current boxed value and unbox it to the exact
					// field type before combining.
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (float)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) + newVal);
				} else if (operation == PlayStatModifierType.Subtract) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (float)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) - newVal);
				}
			}
		} else if (fieldInfo.FieldType == typeof(int)) {
			int newVal = 0;
			if (int.TryParse(value, out newVal)) {
				if (operation == PlayStatModifierType.Set) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, newVal);
				} else if (operation == PlayStatModifierType.Add) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (int)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) + newVal);
				} else if (operation == PlayStatModifierType.Subtract) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (int)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) - newVal);
				}
			}
		} else if (fieldInfo.FieldType == typeof(byte)) {
			byte newVal = 0;
			if (byte.TryParse(value, out newVal)) {
				if (operation == PlayStatModifierType.Set) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, newVal);
				} else if (operation == PlayStatModifierType.Add) {
					// Byte arithmetic widens to int, and the cast back keeps only the low eight
					// bits, so 250 + 10 stores 4.
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (byte)((byte)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) + newVal));
				} else if (operation == PlayStatModifierType.Subtract) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (byte)((byte)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) - newVal));
				}
			}
		} else {
			// Any field type not matched above is parsed and cast as ushort, so 5 - 10 stores
			// 65531.
			ushort newVal = 0;
			if (ushort.TryParse(value, out newVal)) {
				if (operation == PlayStatModifierType.Set) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, newVal);
				} else if (operation == PlayStatModifierType.Add) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (ushort)((ushort)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) + newVal));
				} else if (operation == PlayStatModifierType.Subtract) {
					fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, (ushort)((ushort)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats) - newVal));
				}
			}
		}
	}
}
