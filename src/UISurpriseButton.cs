using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// This class controls the action of the surprise button in the main battle screen.
/// </summary>
public class UISurpriseButton : UIButton
{
	public GameObject revealFX;				//the particles to appear (stars) when the surprise is revealed
	public int itemIndex;					//the power up to launch
	public GameObject buttonItem;			//the power up star to show under the button particles

	private Transform thisTransform;		//grab reference to the transform for this button
	private Animation thisAnimation;		//the button animation component (legacy for now)
	
	private void Start()
	{
		thisTransform = transform;
		thisAnimation = GetComponent<Animation>();

		//turn off the fx until needed
		if( revealFX != null )
		{
			revealFX.SetActive( false );
		}

		//register for surprise button message
		NotificationCenter.DefaultCenter.AddObserver( this, "OnSurpriseReady" );
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Cancels a pending RevealButtonItem, so a disabled button does not reveal the item later.
		CancelInvoke();
	}

	/// <summary>
	/// The surprise button was pressed. Act on it
	/// </summary>
	protected override void OnRelease()
	{
		//disable the collider
		GetComponent<Collider>().enabled = false;

        thisAnimation.Play( "surpriseStarPop" );

        if ( MasterAudio.SoundsReady )
        {
            MasterAudio.PlaySoundAndForget("surprisePop", 0.7f, Random.Range(0.8f, 1.3f));
        }

        // The 0.1 s delay lets the pop animation start before the particles and item appear.
        Invoke("RevealButtonItem", 0.1f);

		//message a power item is activated
		NotificationCenter.DefaultCenter.PostNotification( this, "OnSurpriseItemRevealed" );
	}

	/// <summary>
	/// This adjust the star that will appear when the button FX has triggered. (Invoked via button release)
	/// </summary>
	public void RevealButtonItem()
	{
		//show the fx and an item
		if( revealFX != null )
		{
			revealFX.SetActive( true );
		}

		//show the item button items always showing a star, if needed.
        if ( buttonItem != null )
        {
            // The field is overwritten with the new instance, so a second reveal clones that copy
            // rather than the prefab.
            buttonItem = (GameObject)Instantiate(buttonItem, thisTransform.parent.position, Quaternion.identity);
            buttonItem.GetComponentInChildren<Animator>().SetTrigger("surpriseEnter");
        }
	}

	/// <summary>
	/// Restart the lifecycle of the surprise star button and make it clickable.
	/// </summary>
	public void OnSurpriseReady()
	{
		//fire off a popping animation of star and give it some randomness
		string animation = "surpriseStarIdle1";
        // Chooses one of two idle clips at random and a random start point, so buttons shown
        // together don't animate in step.
        if (Random.Range(0, 2) == 0)
        {
            animation = "surpriseStarIdle2";
        }

        thisAnimation[animation].normalizedTime = Random.Range(0f, 1f);
        thisAnimation.Play(animation);
		
		//turn the collider back on
        GetComponent<Collider>().enabled = true;
		
		//hide the fx
		revealFX.SetActive( false );
	}
}
