/// <summary>
/// Whether an ObjectivesWindow is the end-of-level window or the pause window.
/// </summary>
public enum ObjectiveWindowType
{
	EndWindow,
	PauseWindow
}
