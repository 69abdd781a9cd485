/*
 * Tints the light ray material once at start, using either the set tint or the current fog color
 * from the linked sky and fog manager.
 */
using UnityEngine;

public class LightRayManager : MonoBehaviour {

	public bool manageLightRays;
	public Material lightRayMaterial;
	public string property = "_Tint";
	public Color tint;
	public bool useFogColorInstead;
	public SkyAndFogManager skyAndFogManager;


	// Use this for initialization
	void Start () {
		if (this.manageLightRays && lightRayMaterial != null){
			if (lightRayMaterial.HasProperty(property)) {
				if (useFogColorInstead && skyAndFogManager != null){
					// Color addition works per channel, so this brightens red, green and blue by
					// 0.2 and lowers alpha by 0.45. For example, fog alpha 1 becomes 0.55.
					tint = skyAndFogManager.skyAndFog[skyAndFogManager.skyFogIndex].fogColor + new Color(0.2f,0.2f,0.2f, -0.45f);
				}
				lightRayMaterial.SetColor(property, tint);
			}
		}
	}
}
