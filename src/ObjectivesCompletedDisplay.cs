/*
 * Shows GameState's total of completed objectives, set at Start and refreshed whenever
 * NewCompleteObjective is called on this component.
 */
using UnityEngine;
using PreviewLabs;
using UnityEngine.UI;

public class ObjectivesCompletedDisplay : MonoBehaviour 
{
	public               Text                text;

	void Start () 
	{
		if (text == null) 
		{
			text = GetComponent<Text>();
		}

		UpdateDisplay();
	}

	void NewCompleteObjective()
	{
		UpdateDisplay();
	}

	public void UpdateDisplay()
	{
		if (text != null) 
		{
			int completedTotal = Singlet<GameState>.Instance.GetCompletedObjectivesCount();
			text.text = completedTotal.ToString();
		}
	}
}
