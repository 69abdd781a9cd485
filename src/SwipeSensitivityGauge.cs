using UnityEngine;

/// <summary>
/// Watches the player's swipes while the start menu waits (GameParameters.gaugeSensitivity):
/// GameUIManager starts gauging when the start menu shows and stops it when the run starts. No
/// code reads a result, so it only keeps whether it is gauging.
/// </summary>
public class SwipeSensitivityGauge : MonoBehaviour
{
	private bool gauging;

	public void StartGauging()
	{
		gauging = true;
	}

	public void StopGauging()
	{
		gauging = false;
	}
}
