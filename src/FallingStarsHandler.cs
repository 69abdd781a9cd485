/*
 * Moves a particle emitter along with the level and switches its emission on and off. Each module
 * load tweens the object to a module near the end of the builder's active list, plus a rotated
 * offset. Level-end and replay notifications set the emission rate to zero and back to the rate
 * read in Awake.
 */
using UnityEngine;

public class FallingStarsHandler : MonoBehaviour 
{
	CharacterMotor playerMotor;
    ParticleSystem ps;
    ParticleSystem.EmissionModule em;
    float rate;

    public int moduleIndex = 1;
    public Vector3 offset = Vector3.zero;

    void Awake()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnReplay");

        ps = GetComponent<ParticleSystem>();
        em = ps.emission;
        // The starting rate is kept so OnReplay can restore it after OnLevelEnd has zeroed it.
        rate = em.rateOverTime.constant;
    }

    void OnEnable()
    {
        if (Singlet<LevelBuilder>.IsReady())
        {
            em.enabled = true;
            Singlet<LevelBuilder>.Instance.OnModuleLoaded += NewModuleLoaded;
        }
    }

    void OnDisable()
    {
        if (Singlet<LevelBuilder>.IsReady())
        {
            Singlet<LevelBuilder>.Instance.OnModuleLoaded -= NewModuleLoaded;
        }
    }

    void NewModuleLoaded(LevelModule levelModule)
    {
        // The target index comes from the active module count: 7 modules gives index 5, 3 gives
        // index 2, and 0 stays at 0.
        moduleIndex = Singlet<LevelBuilder>.Instance.activeModules.Count;
        if (moduleIndex > 5)
        {
            moduleIndex -= 2;
        }
        else if (moduleIndex > 0)
        {
            moduleIndex--;
        }

        playerMotor = Singlet<GameState>.Instance.playerMotor;
        // The tween lasts baseSpeed divided by speed, so a player moving at twice the base speed
        // gives a 0.5 second move.
        LeanTween.moveLocal(gameObject, Singlet<LevelBuilder>.Instance.activeModules[moduleIndex].transform.position +
                                        Singlet<LevelBuilder>.Instance.activeModules[moduleIndex].transform.TransformDirection(offset), 
                                        playerMotor.baseSpeed / playerMotor.speed);
    }

    void OnLevelEnd()
    {
        em.rateOverTime = 0f;
    }

    void OnReplay()
    {
        em.rateOverTime = rate;
    }

    public void DisableFallingStars()
    {
        em.enabled = false;
    }

    public void EnableFallingStars()
    {
        em.enabled = true;
    }
}
