/*
 * Writes the count of newly completed objectives from the linked meters into a Text each time the
 * object is enabled; missing references leave the text unchanged.
 */
using UnityEngine;
using PreviewLabs;
using UnityEngine.UI;

public class ObjectiveCountDisplay : MonoBehaviour 
{
	public               Text                uiTextObject;
	public               UIObjectiveMeters   objectiveMeters;

	void Awake()
	{
		if (uiTextObject == null) 
		{
			uiTextObject = GetComponent<Text>();
		}
	}

	void  OnEnable ()
	{
		if (uiTextObject != null && objectiveMeters != null) 
		{
			uiTextObject.text = objectiveMeters.GetNewlyCompletedObjectivesCount().ToString();
		}
	}
}
