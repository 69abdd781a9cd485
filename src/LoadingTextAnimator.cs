/*
 * Fades the listed texts to a colour once a camera mask finishes. The "StartLevel" notification
 * hooks the mask's end event, and that event shows the cover and starts one delayed tween per
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTextAnimator : MonoBehaviour
{
	public float time = 0.0f;
	public float delay = 0.0f;
	public Color color = Color.white;
	public RectTransform[] textObjs;
	public GameObject screenCover;

	public UICameraMask camMask;
	
	private void Awake()
	{
		NotificationCenter.DefaultCenter.AddObserver(this, "StartLevel");
	}
	
	private void StartLevel()
	{
		if (camMask != null)
		{
			camMask.OnEnd += OnMaskEnd;
		}
	}
	
	private void OnMaskEnd()
	{
		screenCover.SetActive (true);

		foreach (RectTransform tempText in textObjs)
		{
			LeanTween.textColor(tempText, color, time).setDelay(delay);
		}
	}
}
