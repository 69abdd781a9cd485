/*
 * Menu button that restarts the level through GameState after the base release.
 */
using UnityEngine;

public class UIReplayButton : UIMenuButton {

	protected override void OnRelease () {
		base.OnRelease ();

		Singlet<GameState>.Instance.RestartLevel();
	}
}
