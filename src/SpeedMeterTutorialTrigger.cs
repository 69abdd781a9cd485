/*
 * Holds tutorial trigger settings. Start only returns early for an Activate trigger with no
 * object, and Update does nothing.
 */
using UnityEngine;

public class SpeedMeterTutorialTrigger : MonoBehaviour 
{
	public int tutorialIndex;

	public TutorialTriggerType triggerType;
	public string triggerName;
	public GameObject triggerObject;

	void Start () 
	{
		switch(triggerType)
		{
			case TutorialTriggerType.Activate:
			{
				if (triggerObject == null) return;
				break;
			}
			default: break;
		}
	}

	void Update () 
	{

	}
}
