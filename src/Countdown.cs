/*
 * Plays a 1.5 s countdown on the animator, timed with unscaled time so it runs even when
 * Time.timeScale is 0, then calls OnEnd. Each start adds a handler that removes itself and posts
 * UnPauseGame or OnGameStart, and a pause during a running countdown cancels it.
 */
using UnityEngine;
using System;
using System.Collections;
using DarkTonic.MasterAudio;

public class Countdown : MonoBehaviour 
{
	public Animator animator;

	private bool countdownStarted = false;

	public Action OnEnd;
	
	void Start () 
	{
		if (animator == null)
			animator = GetComponent<Animator>();

        NotificationCenter.DefaultCenter.AddObserver(this, "PauseGame");
		NotificationCenter.DefaultCenter.AddObserver(this, "StartUnPauseCountdown");
		NotificationCenter.DefaultCenter.AddObserver(this, "StartRespawnCountdown");
	}

	public void StartUnPauseCountdown()
	{
		// A second unpause request while counting posts PauseGame, which this object also
		// observes.
		if (countdownStarted)
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "PauseGame");	
		}
		else
		{
			animator.SetTrigger(HashIDs.appear);
			OnEnd += UnPauseGame;
			StartCoroutine(StartCountdown());
		}
	}

	public void StartRespawnCountdown()
	{
		animator.SetTrigger(HashIDs.appear);
		OnEnd += StartGame;
		StartCoroutine(StartCountdown());
	}

	IEnumerator StartCountdown()
	{
		countdownStarted = true;
		float t = 0;
		while (t < 1.5f)
		{
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		countdownStarted = false;

		if (OnEnd != null)
			OnEnd();
	}

    void PauseGame()
    {
        if (Singlet<GameState>.Instance.gameStarted && countdownStarted)
        {
            StopAllCoroutines();
            // Removing UnPauseGame keeps a later countdown from also unpausing.
            OnEnd -= UnPauseGame;
            animator.SetTrigger(HashIDs.disappear);
            countdownStarted = false;
        }
    }

	void UnPauseGame()
	{
		OnEnd -= UnPauseGame;
		NotificationCenter.DefaultCenter.PostNotification(this, "UnPauseGame");
	}

	void StartGame()
	{
		OnEnd -= StartGame;
		NotificationCenter.DefaultCenter.PostNotification(this, "OnGameStart");
	}
}
