/*
 * After each `StartLevel` notification, counts frames for `fpsCheckDuration` seconds and saves a
 * 0.75 or 1.0 screen resolution multiplier, depending on whether the average FPS falls below
 * `switchFPS`.
 */
using UnityEngine;
using System.Collections;

public class ResolutionManager : MonoBehaviour
{
	public float fpsCheckDuration = 3.0f;
	public float switchFPS = 30.0f;
	
	void Start ()
	{
		if (GameParameters.Instance.adjustResolution)
			NotificationCenter.DefaultCenter.AddObserver(this, "StartLevel");
	}

	void StartLevel ()
	{
		StartCoroutine(DetermineFPS());
	}
	
	IEnumerator DetermineFPS ()
	{
		float elapsedTime = 0.0f;
		int frameCount = 0;
		
		while (elapsedTime < fpsCheckDuration)
		{
			frameCount++;
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		// Example: 75 frames over 3.0 seconds gives 25 FPS, which is below 30, so 0.75 is stored.
		var fps = frameCount / elapsedTime;
		
		if (fps < switchFPS)
		{
			PreviewLabs.PlayerPrefs.SetFloat("screenResMultiplier", 0.75f);
		}
		else
		{
			PreviewLabs.PlayerPrefs.SetFloat("screenResMultiplier", 1.0f);
		}
	}
}
