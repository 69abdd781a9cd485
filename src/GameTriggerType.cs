/// <summary>
/// What a GameEventTrigger value is measured against.
/// </summary>
public enum GameTriggerType
{
	ModuleIndex,
	PlayerModuleIndex,
	Distance,
	PlayTime
}
