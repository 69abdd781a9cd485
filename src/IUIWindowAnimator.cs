/// <summary>
/// Marks a UI window that animates its own content when it opens.
/// </summary>
public interface IUIWindowAnimator
{
}
