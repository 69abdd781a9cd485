using UnityEngine;

/// <summary>
/// Jitters a RectTransform's offsets and rotation with linearly decaying intensity, then puts it
/// back where it started.
/// </summary>
public class UIShake : MonoBehaviour
{
	public bool shaking;			//is this object mid shaking/
	public float shakeIntensity;	//max amount it can shake
	public float shakeDecay;
	public RectTransform rectTrans;	//capturing the rect transform component of a UI element	

	//the initial position and rotation of the objects before any shaking. It is reset to here when shaking is stopped
	Vector2 originalOffsetMin;
	Vector2 originalOffsetMax;
	Vector3 originalRotation;

	//private variables
	Vector2 offset;
	float intensity;

	public bool position = true;                                        //should we shake position?
	public bool rotation = true;                                        //should we shake the rotation?

	void Awake()
	{
		//grab the rect transform
		if( rectTrans == null )
		{
			rectTrans = GetComponent<RectTransform>();		
		}
	}

	void Update()
	{
		if( shaking )
		{
			if( intensity > 0 )
			{
				// The same random offset goes in opposite directions on min and max, so the rect
				// moves and resizes about its centre.
				offset = new Vector2( Random.Range( -intensity, intensity ), Random.Range( -intensity, intensity ) );

				if( position )
				{
					rectTrans.offsetMin = originalOffsetMin + offset;
					rectTrans.offsetMax = originalOffsetMax - offset;
				}

				if( rotation )
				{
					// The offset is reused as degrees. Rotation jitter is in degrees while
					// position jitter is in pixels.
					rectTrans.localEulerAngles = originalRotation + new Vector3( offset.x, offset.y );
				}

				// Decay is per frame, not per second. Example: intensity 10 and decay 0.5 gives 20
				// frames of shaking. A decay of 0 never ends the shake.
				intensity -= shakeDecay;	//systematic decay
			}
			else
			{
				StopShake();
			}
		}
	}

	/// <summary>
	/// Start the shake sequence
	/// </summary>
	public void Shake()
	{
		//save the original rotation and position before the shake begins.
		originalOffsetMin = rectTrans.offsetMin;
		originalOffsetMax = rectTrans.offsetMax;
		originalRotation = rectTrans.localEulerAngles;
        intensity = shakeIntensity;
        shaking = true;
	}

    /// <summary>
    /// Use this one if restarting a shake to the same originator UIShake
    /// </summary>
    /// <param name="theIntensity"></param>
    /// <param name="decay"></param>
    public void DoShake(float theIntensity, float decay)
    {
        //save the original rotation and position before the shake begins.
        if( !shaking )
        {
            originalOffsetMin = rectTrans.offsetMin;
            originalOffsetMax = rectTrans.offsetMax;
            originalRotation = rectTrans.localEulerAngles;
        }

        shakeIntensity = theIntensity;
        intensity = theIntensity;
        shakeDecay = decay;

        shaking = true;
    }

	/// <summary>
	/// Stop the shake sequence and reset all transform changes that were made during the shake.
	/// </summary>
	public void StopShake()
	{
        // Clearing intensity and decay means a later Shake uses 0 unless shakeIntensity is set
        // again.
        shaking = false;
		shakeDecay = 0;
		shakeIntensity = 0;
		intensity = 0;
		rectTrans.offsetMin = originalOffsetMin;
		rectTrans.offsetMax = originalOffsetMax;
		rectTrans.localEulerAngles = originalRotation;
	}
}
