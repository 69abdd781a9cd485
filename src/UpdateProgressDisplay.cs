/*
 * Shows update progress on a slider and resets it to zero on each enable. It disables itself when
 * no slider is found. Internet-check progress fills only the first half.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateProgressDisplay : MonoBehaviour 
{
	public Slider slider;

	void OnEnable () 
	{
		if ( slider == null ) {
			slider = GetComponent<Slider>();
		}
		if ( slider == null ) {
			enabled = false;
			return;
		}
		slider.value = 0;
		// It subscribes only if UpdateManager is ready; OnDisable checks the same way.
		if ( Singlet<UpdateManager>.IsReady() ) {
			Singlet<UpdateManager>.Instance.OnProgress += UpdateDisplay;
		}
		Singlet<InternetAvailability>.Instance.OnChecking += UpdateDisplayByHalf;
	}

	void OnDisable () 
	{
		if ( Singlet<UpdateManager>.IsReady() ) {
			Singlet<UpdateManager>.Instance.OnProgress -= UpdateDisplay;
		}
		Singlet<InternetAvailability>.Instance.OnChecking -= UpdateDisplayByHalf;
	}

	void UpdateDisplay( float progress ) 
	{
		slider.value = progress;
	}

	void UpdateDisplayByHalf( float progress )
	{
		// e.g. a check progress of 1 shows 0.5.
		slider.value = progress * 0.5f;
	}
}
