/*
 * Holds the serializable settings for one tutorial step: when it triggers, which input region or
 * button it watches, how it is shown and slowed down, and runtime flags such as reserved and
 * completed. The obstacleModuleName property reads the obstacle module's name once and then serves
 * it from a cache.
 */
using UnityEngine;
using System;

[Serializable]
public class Tutorial
{	
    public int tutorialID;
	public Transform obstacleModule;
	/// <summary>
	/// Stays null until obstacleModuleName is first read.
	/// </summary>
	private string m_obstacleModuleName;
	public float triggerTime;
	public float triggerDistance;
	public float triggerDelay;
	public int triggerAfterModule;
	public TutorialType type;

	public Vector2 offsetFromCenter;
	public float inputRadius;
	public string buttonName;
	public bool ignoreOtherInputs;
	public bool suspendOtherInputs;
	public bool mustBeGrounded;
	public bool mustNotBeDodgingDown;
	public float duration = 4f;
	public float timeScale = 0.1f;
	public string tutorialText = string.Empty;
	public bool displayMessage = true;
	public bool repetitive;
	public bool deactivateManually;
	public int linkedTutorial = -1;
	public bool completeOnFail;

	// hidden vars
    public bool reserved { get; set; }
	[HideInInspector] public bool completed;
	
	public string obstacleModuleName
	{
		get 
		{
			// The name is read only on the first call, so later changes to obstacleModule or its
			// name are not reflected.
			if (m_obstacleModuleName == null)
			{
				m_obstacleModuleName = obstacleModule.name;
			}
			return m_obstacleModuleName;
		}
	}
}
