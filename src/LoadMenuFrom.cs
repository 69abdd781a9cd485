/// <summary>
/// How the menu is reached from a level, saved in the "toMenuFrom" pref. 0 (no name) is the first
/// load from the intro. MenuMusicManager starts the menu music at 18 s for 1 and at 52.753 s for
/// 2 and 3, the two level-completed cases.
/// </summary>
public enum LoadMenuFrom
{
	ExitLevel = 1,
	Level = 2,
	ReplayCompleted = 3
}
