/// <summary>
/// The ways past an obstacle, as flags: CharacterMotor tests each with a bitwise and.
/// </summary>
[System.Flags]
public enum ObstacleEscape
{
	Above = 1,
	Below = 2,
	Left = 4,
	Right = 8
}
