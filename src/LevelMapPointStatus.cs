/// <summary>
/// State of a level on the map. 0, the default of a new point, is a level not reached yet (LevelMap
/// only sets Active on the current level and Complete on completed ones).
/// </summary>
public enum LevelMapPointStatus
{
	Active = 1,
	Complete = 2
}
