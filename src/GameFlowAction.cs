/// <summary>
/// The player's last step through the game, saved as an int in the "lastGameFlowAction" pref. The
/// "toMenuFrom" pref, written with LoadMenuFrom values, is read back as one too: NONE (0) is the
/// first load of the menu, 1 to 3 are the LoadMenuFrom values. Replay is 3: GameState counts a
/// level replay when the saved action is 3.
/// </summary>
public enum GameFlowAction
{
	NONE = 0,
	Play = 1,
	PlayAgain = 2,
	Replay = 3,
	Pause = 4,
	Unpause = 5,
	OPENED_STORE = 6,
	CLOSED_STORE = 7,
	OPENED_HELP = 8,
	CLOSED_HELP = 9,
	OPENED_FRIENDS = 10,
	CLOSED_FRIENDS = 11,
	OPENED_CHARACTER_WINDOW = 12,
	CLOSED_CHARACTER_WINDOW = 13,
	OPENED_OBJECTIVES = 14,
	CLOSED_OBJECTIVES = 15,
	RATED_GAME = 16
}
