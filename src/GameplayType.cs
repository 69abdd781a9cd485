/// <summary>
/// Camera and obstacle mode of a run; Normal unless a LookBack section switches it.
/// </summary>
public enum GameplayType
{
	Normal,
	LookBack,
	LookAhead
}
