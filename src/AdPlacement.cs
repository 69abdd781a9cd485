/// <summary>
/// Where an interstitial ad is shown; None is the value before any ad has been shown.
/// </summary>
public enum AdPlacement
{
	None,
	Home,
	Replay
}
