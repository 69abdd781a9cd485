using UnityEngine;

/// <summary>
/// Triggers the player's elevate sequence at the end of a level
/// </summary>
public class ElevatePlayerTrigger : MonoBehaviour 
{
	public GameObject elevateFX;
	public GameObject starSpreadFX;
	public ParticleSystem elevateLightFX;
	public ParticleSystem starDustFX;
	public Transform finalDestination;
	public GameObject booster;

	CharacterMotor playerMotor;
	CameraController camController;

	ParticleSystem.EmissionModule elevateLightFXEmitter;
	ParticleSystem.EmissionModule starDustFXEmitter;
	float elevateLightFXRate;
	float starDustFXRate;

	Transform cameraTarget;
	
	// Use this for initialization
	void Start () 
	{
		this.camController = Camera.main.transform.root.GetComponent<CameraController>();
		this.elevateLightFXEmitter = this.elevateLightFX.emission;
		this.starDustFXEmitter = this.starDustFX.emission;
		this.elevateLightFXRate = this.elevateLightFXEmitter.rateOverTimeMultiplier;
		this.starDustFXRate = this.starDustFXEmitter.rateOverTimeMultiplier;
	}
	
	void OnEnable()
	{
		this.elevateFX.SetActive(false);
        this.starSpreadFX.SetActive(false);
		this.booster.SetActive(true);
	}

	void OnDisable()
	{
		// Restores each emitter to the rate recorded at start, undoing the zeroing done on entry,
		// so a reused trigger starts with normal emission.
		this.elevateLightFXEmitter.rateOverTimeMultiplier = this.elevateLightFXRate;
		this.starDustFXEmitter.rateOverTimeMultiplier = this.starDustFXRate;
		// Drops pending ElevatePlayer and CompleteLevel calls so a disabled trigger cannot
		// complete the level later.
		CancelInvoke();
	}
	
	void OnTriggerEnter()
	{
		this.playerMotor = Singlet<GameState>.Instance.playerMotor;
		this.playerMotor.StopRunning();
		this.playerMotor.powerUpper.DeactivateAll();
		this.elevateFX.SetActive(true);
        this.starSpreadFX.SetActive(true);
		// Emission is zeroed while the elevate effects play; OnDisable is what restores it.
		this.elevateLightFXEmitter.rateOverTimeMultiplier = 0;
		this.starDustFXEmitter.rateOverTimeMultiplier = 0;
		// ElevatePlayer runs 0.3 seconds after entry and CompleteLevel at 8 seconds, leaving time
		// for the 5 second camera tween to finish.
		Invoke("ElevatePlayer", 0.3f);
		Invoke("CompleteLevel", 8);
	}

	void ElevatePlayer()
	{
		TweenManager tm;

		// The camera target is made once and reused on later triggers; on reuse its tweens are
		// cleared so an old elevate tween cannot run alongside the new one.
		if(this.cameraTarget == null)
		{
			this.cameraTarget = (new GameObject("newCameraTarget")).transform;
			this.cameraTarget.SetParent(this.transform);
			this.cameraTarget.position = camController.target.position;
			// don't forget to add an audio listener since overrides the one on the main camera
			cameraTarget.gameObject.AddComponent<AudioListener>();
			tm = cameraTarget.gameObject.AddComponent<TweenManager>();
		}
		else
		{
			tm = this.cameraTarget.GetComponent<TweenManager>();
			tm.Clear();
		}

		// The camera must be retargeted before the player is deactivated, or it would go on
		// following a disabled object.
		camController.target = this.cameraTarget;

		this.playerMotor.gameObject.SetActive(false);
		Tween finishTween = tm.GetNewTween();
		finishTween.tweenName = "elevate";
        finishTween.tweenTarget = finalDestination;
		finishTween.tweenEaseType = EaseType.InOut;
		finishTween.tweenEndTime = 0;
		finishTween.tweenStartTrigger = TweenTrigger.None;
		finishTween.OnEnd = () => {camController.StopFollowing(true);};
		finishTween.tweenDuration = 5;
		tm.Add(finishTween, true);
	}

	void CompleteLevel()
	{
		// notify that the level has been completed
		NotificationCenter.DefaultCenter.PostNotification(this, "OnLevelComplete");
	}
}
