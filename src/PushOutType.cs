/// <summary>
/// How a PushOutTrigger moves the player.
/// </summary>
public enum PushOutType
{
	Jump,
	Slide,
	PreviousLane,
	SpecifiedLane,
	Target,
	Up
}
