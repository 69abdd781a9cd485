/*
 * A collectible pays out when a collider tagged Player or Vacuum enters its trigger: it hides its
 * item renderers, plays its effects, credits stars and raises PickedUp. The wasPickedUp flag
 * blocks repeats until the object is enabled again. OnEnable restores the renderer states and
 * animation recorded earlier so the same object can be reused, and OnDisable resets any physics
 * and MoveToCharacter motion. A player pickup also feeds PickupItemManager's static streak and
 * uses its running pitch for the sound.
 */
using UnityEngine;
using System;

public class PickupItem : MonoBehaviour
{
  public PickupItemType pickupType;
  public Transform[] items;
  public bool wasPickedUp;
  public int pointsWorth = 1;
  public bool canDoubleUp = true;
  public Animation anim;
  public bool startAnimAtRandomTime;
  public ParticleSystem vfx;
  public ParticleSystem trailVfx;
  public MoveToCharacter moveToCharacter;
  public string audioName = "pickupStar";
  public bool useManagerPitch = true;
  protected AudioSource audio;
  private Renderer[] itemRenderers;
  /// <summary>
  /// Holds each item renderer's enabled state at Awake, indexed like items, so OnEnable restores
  /// the original look instead of turning every renderer on.
  /// </summary>
  private bool[] initialRenderStates;
  private ParticleSystem.EmissionModule trailVfxEmmiter;
  private float trailVfxRate;
  private string animName;
  
  public event EventHandler PickedUp;
  
  void Awake()
  {
    audio = GetComponent<AudioSource>();
    
    // With no items, itemRenderers stays null and ToggleItemRenderers does nothing.
    if (items.Length > 0)
    {
      itemRenderers = new Renderer[items.Length];
      initialRenderStates = new bool[items.Length];
      
      for (var i = 0; i < items.Length; i++)
        {
        itemRenderers[i] = items[i].GetComponent<Renderer>();
        initialRenderStates[i] = itemRenderers[i].enabled;
    }
    }
    
    if (vfx == null)
        vfx = GetComponentInChildren<ParticleSystem>();
    
    if (anim == null)
        anim = GetComponent<Animation>();
    
    if (trailVfx != null)
    {
        trailVfxEmmiter = trailVfx.emission;
        trailVfxRate = trailVfxEmmiter.rateOverTimeMultiplier;
    }
    
    if (moveToCharacter == null)
        moveToCharacter = GetComponentInChildren<MoveToCharacter>();
    
    if (vfx != null && !Singlet<GameState>.Instance.gameStarted)
        vfx.Play();
  }
  
  public void OnTriggerEnter(Collider other)
  {
    // Stops a second trigger entry from counting the same pickup twice.
    if (wasPickedUp)
      return;
    
    if (other.CompareTag("Player"))
    {
      // The streak is counted first, so the pitch used below already includes this pickup's
      // increment.
      PickupItemManager.AddToStreak();
      
      if (vfx != null)
        vfx.Play();
      
      if (trailVfx != null)
        trailVfxEmmiter.rateOverTimeMultiplier = 0f;
      
      wasPickedUp = true;
      
      ToggleItemRenderers(false);

      Singlet<GameState>.Instance.AddStar(pointsWorth);
      
      if (useManagerPitch)
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(audioName, transform, 1f, PickupItemManager.audioPitch);
      else
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(audioName, transform);
            
      if (PickedUp != null)
      {
        PickedUp();
      }
    }
    else if (other.CompareTag("Vacuum"))
    {
      if (vfx != null)
        vfx.Play();
      
      wasPickedUp = true;
      
      ToggleItemRenderers(false);
      
      other.GetComponent<Vacuum>().AddStar(pointsWorth);
      
      if (trailVfx != null)
        trailVfxEmmiter.rateOverTimeMultiplier = 0f;
      
      if (PickedUp != null)
      {
        PickedUp();
      }
    }
  }
  
  void PlaySoundRandomPitch()
  {
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("pickupStar", transform, 1f, UnityEngine.Random.Range(1.2f, 2f));
  }
  
  void OnEnable()
  {
    // Re-enabling a collected item clears the flag and sets the layer back before it can be picked
    // up again.
    if (wasPickedUp)
    {
      gameObject.layer = 10;
      
      wasPickedUp = false;
    }
    
    if (itemRenderers != null)
    {
      for (var i = 0; i < itemRenderers.Length; i++)
      {
        itemRenderers[i].enabled = initialRenderStates[i];
      }
    }
    
    if (audio != null)
      audio.pitch = 1f;
    
    // The multiplier is set back to the emission rate saved in Awake, undoing the zero set on
    // pickup.
    if (trailVfx != null)
      trailVfxEmmiter.rateOverTimeMultiplier = trailVfxRate;
    
    if (anim != null)
    {
      anim.enabled = true;
      anim.Play(PlayMode.StopAll);
      
      // The name of the clip playing after Play is looked up once and cached, and later enables
      // reuse it for the random start offset.
      if (string.IsNullOrEmpty(animName))
        animName = CurrentAnimationName();
      
      if (startAnimAtRandomTime && !string.IsNullOrEmpty(animName))
        anim[animName].normalizedTime = UnityEngine.Random.Range(0f, 1f);
    }
  }
  
  void OnDisable()
  {
    Rigidbody rb = GetComponent<Rigidbody>();
    
    if (rb != null)
    {
      rb.isKinematic = true;
      rb.useGravity = false;
    }
    
    if (moveToCharacter != null)
    {
      // PickupItemManager.Release puts items it sends toward a character on layer 0, and this
      // returns them to layer 10 before the mover is reset.
      if (moveToCharacter.enabled)
        gameObject.layer = 10;
      
      moveToCharacter.Reset();
    }
  }
  
  public void ToggleItemRenderers(bool enable)
  {
    if (itemRenderers != null)
    {
      for (var i = 0; i < itemRenderers.Length; i++)
      {
        itemRenderers[i].enabled = enable;
      }
    }
  }
  
  public void DoubleUp()
  {
    // Shows the item again, then plays the multiply animation followed by its loop; does nothing
    // when canDoubleUp is false.
    if (canDoubleUp)
    {
      ToggleItemRenderers(true);
      
      if (anim != null)
      {
        anim.Play("starCoinMultiply", PlayMode.StopAll);
        anim.PlayQueued("starCoinMultiLoop");
      }
      
      if (vfx != null)
        vfx.Play();
      
      DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("starPop", transform, 1f, UnityEngine.Random.Range(0.9f, 1.2f));
    }
  }
  
  string CurrentAnimationName()
  {
    // Returns the first state reported as playing, or null when none is.
    foreach (AnimationState state in anim)
    {
      if (anim.IsPlaying(state.name))
        return state.name;
    }
    
    return null;
  }
  
  public void PlayAnimInPlace(string animName)
  {
    // Moves the root of the hierarchy to this object's current position before the clip plays.
    transform.root.position = transform.position;
    anim.Play(animName, PlayMode.StopAll);
  }
  
  public delegate void EventHandler();
}
