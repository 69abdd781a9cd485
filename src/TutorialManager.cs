using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays Tutorial entries. After the entry's triggerDelay it slows the game to the entry's
/// timeScale, shows its text and waits for the input it asks for, reported by SetPlayerInput.
/// The right input succeeds; another input fails unless ignoreOtherInputs; no answer within
/// duration (real seconds, not counted while time stands still) fails. An entry with
/// deactivateManually ignores inputs and time and ends only through Succeed, Fail or Stop.
/// Completion lasts for the run: ResetTutorials clears it when the level is replayed.
/// Found by the "TutorialManager" tag; tutorials are set in the inspector.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public List<Tutorial> tutorials = new List<Tutorial>();

	public Action OnStart;
	public Action OnEnd;
	public Action OnSucceed;

	public bool playing { get; private set; }

	private Tutorial current;
	// Set once the delay is over and the tutorial is on screen.
	private bool shown;
	private float shownTime;
	private float savedTimeScale;

	private CharacterMotor suspendedMotor;
	private bool[] savedSuspended;

	void Update()
	{
		if (!shown || current.deactivateManually || Time.timeScale <= 0f)
			return;

		shownTime += Time.unscaledDeltaTime;
		if (shownTime >= current.duration)
		{
			Fail();
		}
	}

	public Tutorial GetTutorialByID(int id)
	{
		for (int i = 0; i < tutorials.Count; i++)
		{
			if (tutorials[i].tutorialID == id)
				return tutorials[i];
		}

		return null;
	}

	public void Play(int id)
	{
		Play(GetTutorialByID(id));
	}

	/// <summary>
	/// Takes an entry of tutorials or one made on the fly (CharacterMotor.PlayTutorial). A newer
	/// tutorial replaces the one playing; a completed one plays again only when repetitive.
	/// </summary>
	public void Play(Tutorial tutorial)
	{
		if (tutorial == null || !isActiveAndEnabled)
			return;

		if (tutorial.completed && !tutorial.repetitive)
			return;

		if (playing)
			Stop();

		current = tutorial;
		current.reserved = true;
		playing = true;
		shown = false;

		StartCoroutine(Show(tutorial));
	}

	IEnumerator Show(Tutorial tutorial)
	{
		if (tutorial.triggerDelay > 0f)
			yield return Yielders.Get(tutorial.triggerDelay);

		GameState gameState = Singlet<GameState>.Instance;

		shown = true;
		shownTime = 0f;

		savedTimeScale = Time.timeScale;
		gameState.SetTimeScale(tutorial.timeScale);

		if (tutorial.suspendOtherInputs)
			SuspendOtherInputs(gameState.playerMotor, tutorial.type);

		if (tutorial.displayMessage && !string.IsNullOrEmpty(tutorial.tutorialText))
			ShowMessage(tutorial);

		if (OnStart != null)
			OnStart();
	}

	/// <summary>
	/// The player's input while a tutorial plays. data holds the tap's screen "x" and "y" for a Tap,
	/// the "button" name for a ButtonTap.
	/// </summary>
	public void SetPlayerInput(TutorialType input, Hashtable data = null)
	{
		if (!shown || current.deactivateManually)
			return;

		if (input == current.type && InputMatches(data))
		{
			// The right input does not count yet while the player is not in the required state.
			if (PlayerReady())
				Succeed();
		}
		else if (!current.ignoreOtherInputs)
		{
			Fail();
		}
	}

	bool InputMatches(Hashtable data)
	{
		if (current.type == TutorialType.Tap && current.inputRadius > 0f && data != null && data.ContainsKey("x") && data.ContainsKey("y"))
		{
			// offsetFromCenter is a fraction of the screen from its center, with y pointing down.
			float dx = Convert.ToSingle(data["x"]) / Screen.width - 0.5f - current.offsetFromCenter.x;
			float dy = 0.5f - Convert.ToSingle(data["y"]) / Screen.height - current.offsetFromCenter.y;
			return dx * dx + dy * dy <= current.inputRadius * current.inputRadius;
		}

		if (current.type == TutorialType.ButtonTap && !string.IsNullOrEmpty(current.buttonName))
		{
			return data != null && (data["button"] as string) == current.buttonName;
		}

		return true;
	}

	bool PlayerReady()
	{
		CharacterMotor motor = Singlet<GameState>.Instance.playerMotor;
		if (motor == null)
			return true;

		if (current.mustBeGrounded && !motor.controller.isGrounded)
			return false;

		if (current.mustNotBeDodgingDown && motor.state.dodgeDownActive)
			return false;

		return true;
	}

	public void Succeed()
	{
		if (!playing)
			return;

		MarkAsCompleted(current, true);
		End();

		if (OnSucceed != null)
			OnSucceed();

		if (OnEnd != null)
			OnEnd();
	}

	public void Fail()
	{
		if (!playing)
			return;

		if (current.completeOnFail)
			MarkAsCompleted(current, true);
		else
			current.reserved = false;

		End();

		if (OnEnd != null)
			OnEnd();
	}

	/// <summary>
	/// Ends the tutorial playing, neither succeeded nor failed.
	/// </summary>
	public void Stop()
	{
		if (!playing)
			return;

		if (!current.completed)
			current.reserved = false;

		End();

		if (OnEnd != null)
			OnEnd();
	}

	/// <summary>
	/// Marks a tutorial done for this run, so the finder and the triggers skip it; with
	/// completeLinked its linkedTutorial is marked too.
	/// </summary>
	public void MarkAsCompleted(Tutorial tutorial, bool completeLinked)
	{
		tutorial.completed = true;

		if (completeLinked && tutorial.linkedTutorial >= 0)
		{
			Tutorial linked = GetTutorialByID(tutorial.linkedTutorial);
			if (linked != null)
				linked.completed = true;
		}
	}

	/// <summary>
	/// For a replay: ends the tutorial playing and makes every tutorial playable again.
	/// </summary>
	public void ResetTutorials()
	{
		Stop();

		for (int i = 0; i < tutorials.Count; i++)
		{
			tutorials[i].completed = false;
			tutorials[i].reserved = false;
		}
	}

	void End()
	{
		StopAllCoroutines();

		if (shown)
		{
			// The time scale goes back only if nothing else (death, pause) changed it meanwhile.
			if (Time.timeScale == current.timeScale)
				Singlet<GameState>.Instance.SetTimeScale(savedTimeScale);

			RestoreInputs();
		}

		playing = false;
		shown = false;
		current = null;
	}

	/// <summary>
	/// Suspends the player's swipes and taps other than the one asked for. SetPlayerInput is called
	/// before CharacterMotor checks these, so the right input ends the tutorial, lifts the
	/// suspension and still acts.
	/// </summary>
	void SuspendOtherInputs(CharacterMotor motor, TutorialType type)
	{
		if (motor == null)
			return;

		suspendedMotor = motor;
		savedSuspended = new bool[] { motor.swipeUpSuspended, motor.swipeDownSuspended, motor.swipeLeftSuspended, motor.swipeRightSuspended, motor.tapSuspended };

		motor.swipeUpSuspended |= type != TutorialType.SwipeUp;
		motor.swipeDownSuspended |= type != TutorialType.SwipeDown;
		motor.swipeLeftSuspended |= type != TutorialType.SwipeLeft;
		motor.swipeRightSuspended |= type != TutorialType.SwipeRight;
		motor.tapSuspended |= type != TutorialType.Tap;
	}

	void RestoreInputs()
	{
		if (suspendedMotor == null)
			return;

		suspendedMotor.swipeUpSuspended = savedSuspended[0];
		suspendedMotor.swipeDownSuspended = savedSuspended[1];
		suspendedMotor.swipeLeftSuspended = savedSuspended[2];
		suspendedMotor.swipeRightSuspended = savedSuspended[3];
		suspendedMotor.tapSuspended = savedSuspended[4];

		suspendedMotor = null;
	}

	/// <summary>
	/// Shows the tutorial text (a Strings key, or the text itself) at offsetFromCenter.
	/// </summary>
	void ShowMessage(Tutorial tutorial)
	{
		string text = GameStrings.Get(tutorial.tutorialText);
		if (string.IsNullOrEmpty(text))
			text = tutorial.tutorialText;

		GameMessageManager messages = Singlet<GameMessageManager>.Instance;
		GameMessage message = messages.GetAvailableMessage();
		message.text = text;
		message.creationAt = GameMessageAnchor.Screen;
		message.anchorPoint = GameMessageAnchor.Screen;
		message.screenPosition = ScreenPosition.Middle;
		message.creationAtPoint = new Vector3(tutorial.offsetFromCenter.x, tutorial.offsetFromCenter.y, 0f);
		// Messages run on game time, which the tutorial slows: this lasts about duration real
		// seconds, and ends soon after the tutorial once time runs normally again.
		message.duration = tutorial.timeScale > 0f ? tutorial.duration * tutorial.timeScale : tutorial.duration;
		messages.DisplayMessage(message);
	}
}
