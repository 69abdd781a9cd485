/*
 * Runs a revive timer that drains a slider from full to empty over `seconds`. Each tap
 * notification pushes the elapsed time forward by `tapSeconds`. Enabling the component starts the
 * Countdown coroutine and subscribes to taps. On expiry it unsubscribes from taps and posts
 * OnReviveExpire, while an OnRespawn notification stops the coroutine and the tap subscription
 * instead. Pausing freezes the clock without ending the coroutine, and a countdown that ends while
 * paused never posts expiry.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ReviveCountdown : MonoBehaviour
{

    public float seconds = 1;
    public float tapSeconds = .1f;
    public Slider slider;
    [HideInInspector]
    public float elapsedTime = 0;
    private bool paused = false;
    private bool countingDown = false;

    // Use this for initialization
    void Awake()
    {
        if (slider == null)
        {
            slider = GetComponent<Slider>();
        }

        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
    }

    void OnEnable()
    {
        StartCountdown();

        NotificationCenter.DefaultCenter.AddObserver(this, "OnTap");
    }

    IEnumerator Countdown()
    {
        if (slider == null)
        {
            yield break;
        }
        elapsedTime = 0;
        paused = false;
        countingDown = true;
        // The slider shows 1 - elapsed/seconds: with seconds 1 and tapSeconds 0.1, five taps alone
        // take the bar from 1 to 0.5. The slider is written before the increment, so this loop
        // never sets it to exactly 0.
        while (elapsedTime < seconds)
        {
            if (!paused)
            {
                slider.value = 1 - (elapsedTime / seconds);

                elapsedTime += Time.deltaTime;

            }
            yield return null;
        }
        countingDown = false;
        yield return null;
        if (!paused)
        {

            ReviveExpire();

        }
    }

    void OnRespawn()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");
        StopAllCoroutines();
        countingDown = false;
    }

    void ReviveExpire()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTap");
        NotificationCenter.DefaultCenter.PostNotification(this, "OnReviveExpire");
    }

    void OnTap()
    {
        elapsedTime += tapSeconds;
    }

    public void StartCountdown()
    {
        StopCountdown();
        StartCoroutine(Countdown());
    }
    public void StopCountdown()
    {
        StopAllCoroutines();
        countingDown = false;
    }
    public void FinishCountdown()
    {
        if (!paused)
        {
            elapsedTime = seconds;
        }
    }
    public void RestartCountdown()
    {
        StartCountdown();
    }

    public void PauseCountdown()
    {
        paused = true;
    }

    public void ResumeCountdown()
    {
        paused = false;
    }
    public bool IsPaused
    {
        get
        {
            return paused;
        }
        set
        {
            paused = value;
        }
    }

    public bool IsCountingDown
    {
        get
        {
            return countingDown;
        }
    }
}
