/*
 * Adds creditAmount to a named ObscuredUShort field of the GameState play stats through
 * reflection, once per enable, when a collider tagged Player or PlayerWeapon enters.
 */
using System.Reflection;
using UnityEngine;

public class CreditPlayStatsTrigger : MonoBehaviour
{
	public int    creditAmount = 1;
	public string fieldName;
	private bool triggered;
	private FieldInfo fieldInfo;

	private void Awake() {
		// The field is looked up once, so fieldName must name a public field of the play stats
		// type.
		fieldInfo = Singlet<GameState>.Instance.playStats.GetType().GetField(fieldName);
	}

	private void OnTriggerEnter(Collider other) {
		if(!triggered && (other.CompareTag("Player") || other.CompareTag("PlayerWeapon"))) {
			var currentValue = (CodeStage.AntiCheat.ObscuredTypes.ObscuredUShort)fieldInfo.GetValue(Singlet<GameState>.Instance.playStats);
			// The sum is cast to ushort, which wraps past 65535, so 65535 plus 1 gives 0.
			currentValue = (ushort)((ushort)currentValue + (ushort)creditAmount);
			fieldInfo.SetValue(Singlet<GameState>.Instance.playStats, currentValue);
			triggered = true;
		}
	}

	private void OnEnable() {
		triggered = false;
	}
}
