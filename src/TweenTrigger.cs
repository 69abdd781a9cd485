/// <summary>
/// When a queued tween starts: at once (None) or when the tween before it has ended.
/// </summary>
public enum TweenTrigger
{
	None,
	OnTweenEnded
}
