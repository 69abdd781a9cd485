/*
 * While shaking, jitters the local position and rotation randomly each frame and lowers the
 * intensity by shakeDecay per frame until it reaches zero, then resets.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public bool shaking;
    public float shakeDecay;
    public float shakeIntensity;

    protected new Transform transform;

    private void Awake()
    {
        transform = gameObject.transform;
    }

    void Update()
    {
        if (shaking)
        {
            if (shakeIntensity > 0)
            {
                // The position radius is a tenth of the intensity; the defaults of 0.3 and 0.03
                // last about ten frames at any frame rate.
                transform.localPosition = Random.insideUnitSphere * shakeIntensity * 0.1f;
                transform.localEulerAngles = Random.insideUnitSphere * shakeIntensity;

                shakeIntensity -= shakeDecay;
            }
            else
            {
                StopShake();
            }
        }
    }

    public void Shake(float intensity = 0.3f, float decay = 0.03f)
    {
        shakeIntensity = intensity;
        shakeDecay = decay;

        shaking = true;
    }

    public void StopShake()
    {
        shaking = false;
        shakeDecay = 0;
        shakeIntensity = 0;
    }
}
