// Stand-in for the CameraFade script: keeps a fade amount that FadeOut takes from 0 to 1 over frames; draws nothing (not the vendor's code).
using UnityEngine;

public class CameraFade : MonoBehaviour
{
    // host: 0 is clear, 1 fully faded out.
    public float fadeAmount;

    private float fadeDuration;
    private float fadeDelay;
    private bool fading;

    // Fades out over duration seconds after delay seconds.
    public void FadeOut(float duration, float delay)
    {
        fadeDuration = duration;
        fadeDelay = delay;
        fading = true;
    }

    private void Update()
    {
        if (!fading)
        {
            return;
        }
        float dt = Time.deltaTime;
        if (fadeDelay > 0f)
        {
            fadeDelay -= dt;
            if (fadeDelay > 0f)
            {
                return;
            }
            dt = -fadeDelay;
        }
        fadeAmount = fadeDuration > 0f ? Mathf.Min(1f, fadeAmount + dt / fadeDuration) : 1f;
        fading = fadeAmount < 1f;
    }
}
