/// <summary>
/// Whether an ObjectivesWindow is the end-of-level window, the pause window, or the menu's window
/// shown when a level is picked (it lists the objectives and their icons and checks none).
/// </summary>
public enum ObjectiveWindowType
{
	EndWindow,
	PauseWindow,
	StartWindow
}
