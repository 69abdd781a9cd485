/// <summary>
/// Marks a range of modules for a look-back section; the hidden fields are runtime state.
/// </summary>
[System.Serializable]
public class LookBackGameplay {
	public int startModuleNumber;
	public int endModuleNumber;
	[UnityEngine.HideInInspector]
	public int prepModuleNumber;
	[UnityEngine.HideInInspector]
	public int modulesInTheBack;
	[UnityEngine.HideInInspector]
	public int modulesOnScreenAtPrep;
	[UnityEngine.HideInInspector]
	public bool isPreping = false;
	[UnityEngine.HideInInspector]
	public bool isStarted = false;
	[UnityEngine.HideInInspector]
	public bool isComplete = false;
	public bool disableObstacles = true;	// allow the player to run into obstacles behind them
	public bool disablePickups = true;		// allow the player to run into pickups behind them

	/// <summary>
	/// Ready only before prep starts; after completion it never becomes ready again without a
	/// reset.
	/// </summary>
	public bool isReady {
		get {
			return !this.isPreping &&
					!this.isStarted && 
					!this.isComplete;
		}
	}
}
