/*
 * Shows every listed texture and then every material on a model in front of a camera, one frame
 * each. Meanwhile the game is paused, audio is muted and a countdown is displayed. Afterwards it
 * destroys the screen cover and itself, marks the level as loaded, and restores time and music. It
 * attaches to the camera tagged UICamera if one exists; otherwise it uses the main camera and
 * moves the overlay objects to layer 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class TexturePreloader : MonoBehaviour
{
	public Transform 		screenCover;
	
	public List<Material>	materials;
	public List<Texture>	textures;
	public	Renderer		model;
	public TextMesh			progressIndicator;
	public bool				runOnAwake = true;
	public int				countDownStart = 10;
	
	private Camera			cam;
	private Transform		camTrans;
	
	private bool 			loading = false;
	
	void Awake(){
		if(runOnAwake){
			StartPreload();
		}
	}

	public void StartPreload () 
	{
		if(!loading)
		{
			StartCoroutine(Preload());
		}
	}
	
	IEnumerator Preload()
	{
		loading = true;
		
		GameObject uiCam = GameObject.FindGameObjectWithTag("UICamera");
		
		if(uiCam != null)
		{
			cam = uiCam.GetComponent<Camera>();
		}
		else
		{
			cam = Camera.main;
			model.gameObject.layer = 0;
			if(screenCover != null)
			{
				screenCover.gameObject.layer = 0;
			}
			
			if(progressIndicator != null)
			{
				progressIndicator.gameObject.layer = 0;
			}
		}
		
		camTrans = cam.transform;

		// Parenting with worldPositionStays false plus a zero local position puts the whole
		// preloader at the camera.
		transform.SetParent(camTrans, false);
		transform.localPosition = Vector3.zero;
		
		if(screenCover != null)
		{
			screenCover.localScale = new Vector3(ScreenSpace.GetWorldWidth(cam), ScreenSpace.GetWorldHeight(cam), 1);
		}
		
		// Converts items shown into countdown steps. With a start of 10 and 20 items the factor is
		// 0.5, so after 5 items the text reads 10 - ceil(2.5) = 7.
		float factor = ((float)countDownStart/(float)(textures.Count+materials.Count));
		
		int counter = 0;
		
		if(progressIndicator != null)
		{
			progressIndicator.text = "Arriving in ... "+countDownStart;
		}
		
		MasterAudio.MixerMuted = true;
		// Coroutines that yield null still resume every frame while timeScale is 0, so the preload
		// runs while gameplay is frozen.
		Time.timeScale = 0;
		
		for(int i = 0; i < textures.Count; i++)
		{
			model.material.mainTexture = textures[i];
			
			if(progressIndicator != null)
			{
				progressIndicator.text = "Arriving in ... "+(countDownStart-Mathf.CeilToInt(counter*factor));
			}
			
			// Waiting one frame lets the model render with each texture in turn.
			yield return null;
			counter++;
		}
		
		for(int i = 0; i < materials.Count; i++)
		{
			model.material = materials[i];
			
			if(progressIndicator != null)
			{
				progressIndicator.text = "Arriving in ... "+(countDownStart-Mathf.CeilToInt(counter*factor));
			}
			
			yield return null;
			counter++;
		}
		
		if(screenCover != null)
		{
			Destroy(screenCover.gameObject);
		}
		
		// Destroy is deferred until the end of the frame, so the code below still runs.
		Destroy(gameObject);
		
		System.GC.Collect();
		
		Singlet<GameState>.Instance.levelLoaded = true;
		Time.timeScale = 1;
		
		MasterAudio.MixerMuted = false;
		MasterAudio.TriggerNextPlaylistClip("MusicPlaylistController");

        // The ambient playlist is advanced only when its controller exists in the scene.
        if (PlaylistController.InstanceByName("AmbientPlaylistController", false) != null)
        {
            MasterAudio.TriggerNextPlaylistClip("AmbientPlaylistController");
        }
		
		loading = false;
	}	
}
