/*
 * Turns arrow keys or a touch swipe into "Up", "Right", "Left" or "Down", or null when there is
 * none, reading input afresh on each call. Keys are checked before touches.
 */
using UnityEngine;

public static class UserInput
{
	/// <summary>
	/// Holds the finger whose touch began and has not yet produced a swipe; -1 when there is none.
	/// </summary>
	private static int swipeID = -1;

	public static string GetUserInput()
	{
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			return "Up";
		}
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			return "Right";
		}
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			return "Left";
		}

		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			return "Down";
		}
		Touch[] touches = Input.touches;

		for (int i = 0; i < touches.Length; i++)
		{
			Touch touch = touches[i];

			if (touch.phase == TouchPhase.Began)
			{
				swipeID = touch.fingerId;
			}

			// The first Moved phase after a touch begins decides the swipe from that frame's
			// delta. The larger axis wins and must exceed one pixel, so (3,-5) gives "Down". The
			// id is cleared either way, so a small first move yields nothing and one touch yields
			// at most one swipe.
			if (swipeID > -1 && touch.phase == TouchPhase.Moved)
			{
				swipeID = -1;

				Vector2 deltaPosition = touch.deltaPosition;

				if ((Mathf.Abs(deltaPosition.y) > Mathf.Abs(deltaPosition.x)))
				{
					if ((deltaPosition.y > 1f))
					{
						return "Up";
					}
					else if ((deltaPosition.y < -1f))
					{
						return "Down";
					}
				}
				else if ((deltaPosition.x > 1f))
				{
					return "Right";
				}
				else if ((deltaPosition.x < -1f))
				{
					return "Left";
				}
			}

			if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
			{
				swipeID = -1;
			}
		}

		return null;
	}

	public static bool GetUserInput(string input)
	{
		// A swipe is consumed by the first call that sees it, so later calls in the same frame
		// won't return it.
		if ((GetUserInput() == input))
		{
			return true;
		}
		return false;
	}

	public static Vector2 GetDeltaPosition()
	{
		// Only the first touch counts, and only in frames where it moves.
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
		{
			return Input.GetTouch(0).deltaPosition;
		}
		return Vector2.zero;
	}
}
