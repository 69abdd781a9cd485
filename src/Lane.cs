/// <summary>
/// A lane as CharacterMotor counts lanes: -1 left, 0 center, 1 right.
/// </summary>
public enum Lane
{
	Left = -1,
	Center = 0,
	Right = 1
}
