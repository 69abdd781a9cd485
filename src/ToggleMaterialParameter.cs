/*
 * Toggles one named shader parameter on every material in mats each time an "OnTap" notification
 * arrives. Start registers the component with NotificationCenter.DefaultCenter, and OnTap flips
 * each material between the configured target value and the value it held before. Saved values are
 * kept per material in the dictionary that matches parameterType.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleMaterialParameter : MonoBehaviour {
	
	public enum MaterialParameterType {
		Int,
		Float,
		Color,
		Vector
	}
	
	public Material[] mats;
	public string parameterName;
	public MaterialParameterType parameterType;
	public float floatValue;
	/// <summary>
	/// Last value saved from any material, shared across all of them; a material that already held
	/// the target value before it had its own entry is restored to this, or to the type's default
	/// if nothing was ever saved.
	/// </summary>
	float floatValueOrig;
	
	public int intValue;
	int intValueOrig;
	
	public Color colorValue;
	Color colorValueOrig;
	
	public Vector4 vectorValue;
	Vector4 vectorValueOrig;
	
	Dictionary<Material, float> floatOrigs = new Dictionary<Material, float>();
	Dictionary<Material, int> intOrigs = new Dictionary<Material, int>();
	Dictionary<Material, Color> colorOrigs = new Dictionary<Material, Color>();
	Dictionary<Material, Vector4> vectorOrigs = new Dictionary<Material, Vector4>();
	
	void Start () {
		NotificationCenter.DefaultCenter.AddObserver(this, "OnTap");
	}
	
	void OnTap () {
		
		if (Debug.isDebugBuild)
			Debug.Log("Changing Material");
		
		// Each material is checked on its own, so materials that start in different states stay
		// opposite to each other after every tap.
		foreach (Material m in mats) {
			
			if (parameterType == MaterialParameterType.Vector) {
				Vector4 v = m.GetVector(parameterName);
				if (v == vectorValue) {
					m.SetVector(parameterName, vectorOrigs.ContainsKey(m) ? vectorOrigs[m] : vectorValueOrig);
				} else {
					vectorValueOrig = v;
					vectorOrigs[m] = v;
					m.SetVector(parameterName, vectorValue);
				}
			}
			
			else if (parameterType == MaterialParameterType.Color) {
				Color c = m.GetColor(parameterName);
				if (c == colorValue) {
					m.SetColor(parameterName, colorOrigs.ContainsKey(m) ? colorOrigs[m] : colorValueOrig);
				} else {
					colorValueOrig = c;
					colorOrigs[m] = c;
					m.SetColor(parameterName, colorValue);
				}
			}
			
			else if (parameterType == MaterialParameterType.Int) {
				int i = m.GetInt(parameterName);
				if (i == intValue) {
					m.SetInt(parameterName, intOrigs.ContainsKey(m) ? intOrigs[m] : intValueOrig);
				} else {
					intValueOrig = i;
					intOrigs[m] = i;
					m.SetInt(parameterName, intValue);
				}
			} 
			
			else {
				// Any parameterType not matched above also lands here. Exact float equality picks
				// the direction: a material at 0.2 with floatValue 1 saves 0.2 and gets 1 on the
				// first tap, then matches 1 and gets 0.2 back on the second.
				float f = m.GetFloat(parameterName);
				if (f == floatValue) {
					m.SetFloat(parameterName, floatOrigs.ContainsKey(m) ? floatOrigs[m] : floatValueOrig);
				} else {
					floatValueOrig = f;
					floatOrigs[m] = f;
					m.SetFloat(parameterName, floatValue);
				}
			}
		}
	}
}
