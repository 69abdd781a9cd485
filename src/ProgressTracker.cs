/*
 * Fills a slider with the share of level modules the player has crossed, updating on each
 * OnModuleCrossed event; the tracker hides itself in endless levels.
 */
using UnityEngine;
using PreviewLabs;
using UnityEngine.UI;

public class ProgressTracker : MonoBehaviour 
{
	public Slider                progressMeter;
	public Image                 endpoint;
	private CharacterMotor       playerMotor;
	private float                totalModules;
	private float                val;

	void Awake()
	{
		playerMotor = Singlet<GameState>.Instance.playerMotor;
        
        if (progressMeter == null)
        {
            progressMeter = GetComponent<Slider>();
        }

		totalModules = Singlet<LevelBuilder>.Instance.totalModules;
	}

    void OnEnable()
    {
		if(Singlet<LevelBuilder>.Instance.IsEndless)
		{
			gameObject.SetActive(false);
		}
		
        if (playerMotor != null)
        {
            playerMotor.OnModuleCrossed += UpdateMeterValue;
        }

		UpdateMeterValue();
    }

	void OnDisable()
	{
		if (playerMotor != null) 
		{
			// Unsubscribing here keeps repeated enables from adding duplicate handlers.
			playerMotor.OnModuleCrossed -= UpdateMeterValue;
		}
	}

    void UpdateMeterValue()
    {
        // Float division: 3 of 12 modules gives 0.25; the endpoint image turns white only at
        // exactly 1.
        val = playerMotor.modulesCrossed / totalModules;
        progressMeter.value = val;

		if(val == 1f && endpoint != null)
		{
			endpoint.color = Color.white;
		}
    }
}
