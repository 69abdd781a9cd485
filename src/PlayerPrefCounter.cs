/*
 * After a delay on each enable, shows a stored PlayerPrefs count in a badge, spawning an effect
 * under it and hiding it on the next button click; a zero count just hides the badge.
 */
using UnityEngine;
using PreviewLabs;
using UnityEngine.UI;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class PlayerPrefCounter : MonoBehaviour 
{
	public        string             playerPrefKey;
	public        GameObject         counter;
	public        Text               counterText;
	public        Transform          fx;
	public        float              delay;

	private       int                count;
	private       Button             button;

	void Awake()
	{
		if (counterText == null) 
		{
			counterText = GetComponent<Text>();

			if (counterText == null) 
			{
				// Without a Text the component disables itself, so the delayed display never gets
				// scheduled.
				enabled = false;
			}
		}

		button = GetComponent<Button>();
	}

	void OnEnable()
	{
		Invoke("DisplayCount", delay);
	}

	void  OnDisable()
	{
		// Cancels a display still pending from OnEnable.
		CancelInvoke();
	}

	public void DisplayCount() 
	{
		count = PlayerPrefs.GetInt(playerPrefKey, 0);
	
		if (count == 0) 
		{
			if (counter != null) 
			{
				counter.SetActive(false);
			}
			
			return;
		}
		
		if (counterText != null) 
		{
			counterText.text = count.ToString();
		}
		
		if (fx != null) 
		{
			Transform fxTransform = (Transform)Instantiate(fx);
			fxTransform.SetParent(counter.transform, false);		
		}
		
		if (button != null) 
		{
			button.onClick.AddListener(HideCount);		
		}
	}
	
	public void HideCount()
	{
		Button button = GetComponent<Button>();       
		
		// Removing the listener makes the badge hide on one click per display.
		button.onClick.RemoveListener(HideCount);		
		
		if (counter != null) 
		{
			counter.SetActive(false);
		}
	}
}
