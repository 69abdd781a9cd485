/// <summary>
/// When a downloaded asset bundle is applied: first (game parameters and database updates),
/// before the intro, or after it. None is the unset value.
/// </summary>
public enum UpdatePhase
{
	None,
	FirstPass,
	PreIntro,
	PostIntro
}
