/*
 * Picks one sky and fog pairing in Awake, either selectedIndex or a random entry when that index
 * is out of range. It instantiates that pairing's skybox object and applies its fog. Each frame
 * the skybox follows the camera at positionOffset, a replay notification reapplies the fog, and
 * the skybox is destroyed along with this object.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SkyAndFog
{
	public Transform	skyBox;
	public Color 		fogColor;
}

public class SkyAndFogManager : MonoBehaviour {
	
	public Transform 	cam;
	public Vector3 		positionOffset;
	
	public int selectedIndex = -1;	//if you have no reason to make a specific selection - leave this value as -1 - other wise choose the index
									//of the sky box you'd like to load
	
	public float		fogDensity = 0.02f;
	
	public Vector3		skyboxScale;
	
	[HideInInspector]
	public Transform 	skyBox;
	
	[HideInInspector]
	public int 			skyFogIndex;
	
	public List<SkyAndFog>	skyAndFog = new List<SkyAndFog>();
		
	void Awake () {
		
		skyFogIndex = selectedIndex;
		
		// With 3 entries, an index of -1 picks 0, 1 or 2. The list needs at least one entry,
		// because index 0 is used even when it is empty.
		if(skyFogIndex <0 || skyFogIndex >= skyAndFog.Count){
			skyFogIndex = Random.Range(0,skyAndFog.Count);
		}
		
		if(cam == null){
			cam = Camera.main.transform;
		}
			
		SetSkyBox(skyFogIndex);
		
		SetFog(skyFogIndex);
		// The sky comes from the instantiated object, so the render settings skybox material is
		// cleared.
		RenderSettings.skybox = null;
		
        // Registering for "OnReplay" means the notification center calls the OnReplay method by
        // that name.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");
	}

    void Update()
    {
        if (skyBox != null)
        {
            skyBox.position = cam.position + positionOffset;
        }
	}

	//just for when first loaded, minimal fancyness for speed
	public void SetSkyBox(int index)
	{
        var pos = Vector3.zero;
        var rot = Quaternion.identity;

        // A replacement skybox keeps the old one's position and rotation. The first call uses the
        // origin and no rotation.
        if (skyBox != null)
        {
            pos = skyBox.position;
            rot = skyBox.rotation;

            Destroy(skyBox.gameObject);
        }

        skyBox = Instantiate(skyAndFog[index].skyBox, pos, rot) as Transform;
		skyBox.localScale = skyboxScale;
	}

	public void SetFog(int index)
	{
		// A density of exactly 0 turns fog off instead of applying the color.
		if(fogDensity != 0)
		{
			RenderSettings.fog = true;
			RenderSettings.fogMode = FogMode.ExponentialSquared;
			RenderSettings.fogDensity = fogDensity;
			RenderSettings.fogColor = skyAndFog[index].fogColor;
		}else{
			RenderSettings.fog = false;
		}
	}

    public void ResetFog()
    {
        SetFog(skyFogIndex);
    }

    void OnReplay()
    {
        ResetFog();
    }

	void OnDestroy(){
		if(skyBox != null){
			Destroy(skyBox.gameObject);
		}
	}

}
