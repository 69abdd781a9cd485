using System;
using UnityEngine;

/// <summary>
/// Shows its targets when it is enabled and hides them again after visibleTime seconds, then
/// raises OnEnd (CharacterLevelUp levels the character up at that moment).
/// </summary>
public class VisibilityToggler : MonoBehaviour
{
	public GameObject[] targets;
	public float visibleTime = 2f;

	public Action OnEnd;

	void OnEnable()
	{
		SetTargetsActive(true);
		Invoke("Hide", visibleTime);
	}

	void OnDisable()
	{
		CancelInvoke("Hide");
	}

	void Hide()
	{
		SetTargetsActive(false);

		if (OnEnd != null)
		{
			OnEnd();
		}
	}

	void SetTargetsActive(bool active)
	{
		if (targets == null)
		{
			return;
		}

		for (int i = 0; i < targets.Length; i++)
		{
			if (targets[i] != null)
			{
				targets[i].SetActive(active);
			}
		}
	}
}
