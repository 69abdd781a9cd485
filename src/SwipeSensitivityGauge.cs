using UnityEngine;

/// <summary>
/// Watches the player's swipes while the start menu waits (GameParameters.gaugeSensitivity):
/// GameUIManager starts gauging when the start menu shows and stops it when the run starts. No
/// code reads a result, so it keeps nothing.
/// </summary>
public class SwipeSensitivityGauge : MonoBehaviour
{
	public void StartGauging()
	{
	}

	public void StopGauging()
	{
	}
}
