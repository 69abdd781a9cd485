using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// This class controls the Mask image's state on the star meter.
/// </summary>
public class UIStarMeter : MonoBehaviour
{
	public Button button;
	public Animator animator;
	public Material material;			//this material's threshold mask is used to animate the mask fill
	public int tutorialID = 111;
	
	public GameObject particleObject;
	public Transform particlePivot;
	public Image starIcon;
	public Image speedIcon;

	//particle effect components
	private ParticleSystem theParticleSystem;
	private ParticleSystem.EmissionModule theParticleSystemEmitter;
	private float emitterMultiplier = 1;

	//reference to the player
	private CharacterMotor playerMotor;
    private GameState gameState;
	
	private void Awake()
	{
		//find all components on this game object
		if( animator == null )
		{
			animator = GetComponent<Animator>();
		}
		
		if( material == null )
		{
			// The material obtained here is the one written each frame, so it should not be a
			// shared asset.
			material = GetComponent<CanvasRenderer>().GetMaterial();
		}
		
		//get the player
		gameState = Singlet<GameState>.Instance;
		playerMotor = gameState.playerMotor;

		//particles
		if( particleObject != null )
		{
			if( particlePivot == null )
			{
				particlePivot = particleObject.transform;
			}

			theParticleSystem = particleObject.GetComponent<ParticleSystem>();
		}

		// Particles are required: theParticleSystem is set only when particleObject is assigned.
		theParticleSystemEmitter = theParticleSystem.emission;
		emitterMultiplier = theParticleSystemEmitter.rateOverTimeMultiplier;
		// Starts with the star icon before any notifications arrive.
		StarStreakDepleted();
		
		//register for notification events
		NotificationCenter.DefaultCenter.AddObserver( this, "StarStreakLocked" );
        NotificationCenter.DefaultCenter.AddObserver( this, "StarStreakDepleted" );
        NotificationCenter.DefaultCenter.AddObserver( this, "DepleteStarMeter" );
    }
	
	private void OnEnable()
	{
		StarStreakLocked();
	}

	private void Update()
	{
		//adjust the mask threshold based on current star streak value (clamped to 0-1 range) where 0 shows the image and 1 is empty
		material.SetFloat( "_Threshold", 1 - Mathf.Clamp01( ( gameState.starStreak * .01f ) ) );
	}

	/// <summary>
	/// Method responds to the message send from <b>GameState</b> when star streak is locked.
	/// </summary>
	void StarStreakLocked()
	{
		// -1 means no lock was earned. Any other value indexes starStreakMarks.
		if( gameState.starStreakLock == -1 )   //star streak not earned. reset
		{
			ResetMeter();
		}
		else   //star streak was earned. Unlock the streak and show the button
		{
			particleObject.SetActive( true );

			//scale the position of the particles emmiter spawner to match the lock position
			float lockPoint = gameState.starStreakMarks[gameState.starStreakLock] * .01f;
			particlePivot.localScale = new Vector3( particlePivot.localScale.x, lockPoint, particlePivot.localScale.z );

			//scale up the emission rate by the lock point so there is a nice amount of emission for the new nolock
			theParticleSystemEmitter.rateOverTimeMultiplier = lockPoint * emitterMultiplier;

			//unlock the button
			button.interactable = true;

			//animate the button
			if( animator != null )
            {
                animator.SetTrigger(HashIDs.pop);
            }

			//tutorial
			if( gameState.tutorialActive && tutorialID >= 0 )
			{
				gameState.tutorial.Play( tutorialID );
			}

			//flash the image
			StartCoroutine( Flash() );
		}
	}

	/// <summary>
	/// Activate the star streak. This is typically called from UIButton onRelease method
	/// </summary>
	public void Activate()
	{
		// Spending requires a running, unpaused game, an earned lock and a live player, so a press
		// from a stale button does nothing.
		if( gameState.gameStarted && !gameState.gamePaused && gameState.starStreakLock > -1 && !playerMotor.state.dead )
		{
			//debit star streak and send the notification to do all the other stuff spending it
			gameState.UseStarStreak( false );

			//reset the meter
			DepleteStarMeter();
            playerMotor.SuspendShooting( 0.1f );
		}
	}
	
	/// <summary>
	/// Method responds to the message send when star streak needs to reset. Typically when it is activated
	/// </summary>
	void DepleteStarMeter()
	{
		//show a flash
		StartCoroutine( Flash() );

		//reset the meter
        ResetMeter();
		
		//change the image here for show. It flashes out so it won't be seen most of the time but it should be swapped anyway
        if( speedIcon != null )
        {
            // Icons are swapped only when speedIcon is assigned; starIcon must then be set as
            // well.
            starIcon.enabled = false;
            speedIcon.enabled = true;
        }
	}
	
	/// <summary>
	/// Disable the particles and button
	/// </summary>
	public void ResetMeter()
	{
		particleObject.SetActive( false );

		button.interactable = false;

		//reset emitter rate to stock level
		theParticleSystemEmitter.rateOverTimeMultiplier = emitterMultiplier;
	}
	
	/// <summary>
	/// Revert to star icon image. This is typically called via notification when star streak is spnet by the player
	/// </summary>
	void StarStreakDepleted()
	{
		//revert to starIcon
        if( speedIcon != null )
        {
            starIcon.enabled = true;
            speedIcon.enabled = false;
        }
	}

	/// <summary>
	/// Simulate a flash of a white color
	/// </summary>
	/// <returns>The flash.</returns>
	IEnumerator Flash()
	{
		material.SetColor( "_Color", Color.white );

		float val = 1;

		//wait a tad
		yield return Yielders.Get( 0.2f );

		// After a 0.2 s hold at white, the colour fades by 0.1 per frame, about ten frames, down
		// to black.
		while( val > 0 )
		{
			material.SetColor( "_Color", new Color( val, val, val ) );
			val -= .1f;
			yield return null;
		}
	}
}
