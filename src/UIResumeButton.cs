/// <summary>
/// Menu button that posts "StartUnPauseCountdown" after the base release handling.
/// </summary>
public class UIResumeButton : UIMenuButton {
	protected override void OnRelease () {
		base.OnRelease ();
		NotificationCenter.DefaultCenter.PostNotification(this, "StartUnPauseCountdown");
	}
}
