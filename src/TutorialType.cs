/// <summary>
/// The player input a tutorial waits for.
/// </summary>
public enum TutorialType
{
	Tap,
	SwipeUp,
	SwipeDown,
	SwipeLeft,
	SwipeRight,
	ButtonTap
}
