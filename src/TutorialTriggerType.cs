/// <summary>
/// What a SpeedMeterTutorialTrigger does.
/// </summary>
public enum TutorialTriggerType
{
	Activate
}
