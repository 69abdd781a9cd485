using UnityEngine;

/// <summary>
/// The root of a wall-run track module; gateActive is the gate the module has up, which
/// WallRunTrigger reads.
/// </summary>
public class WallRunModule : MonoBehaviour
{
	public enum GateType
	{
		Large,
		Small
	}

	public GateType gateActive;
}
