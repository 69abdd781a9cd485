/*
 * On the first entry after each enable, while the shared lock is open and fewer than the maximum
 * are counted on screen, moves the lightning group sideways into the player's current lane, waits,
 * shows it, then sweeps it forward and hides it. A static counter shared by all instances tracks
 * how many are showing, and this instance's onScreen flag makes sure it is lowered only once.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

/*
 * 
 * LightningTrigger.cs:
 * --------------------
 * 
 * Player trigger for the lightning, to decide when to start the lightning sequence
 * 
 */

/// <summary>
/// Causes a lightning strike to occur
/// </summary>
public class LightningTrigger : ObstacleTrigger
{
    public static int maximumInstancesOnScreen = 2;

    public GameObject lightningGroup = null;
    public Obstacle obstacle;
    
    private Transform lightningGroupTrans = null;
    
    public static int instancesOnScreen;
    private bool onScreen;
    
    protected override void Awake()
    {
        playerMotor = Singlet<GameState>.Instance.playerMotor;
        lightningGroupTrans = lightningGroup.transform;
        
        if(obstacle == null)
        {
            obstacle = GetComponent<Obstacle>();
        }
    }
    
    void OnEnable()
    {
        lightningGroup.SetActive(false);
        triggered = false;
    }
    
    void OnDisable()
    {
        if(onScreen)
        {
            instancesOnScreen--;
            onScreen = false;
        }
    }

    void OnTriggerEnter()
    {
        if (!this.triggered && canActivate &&  instancesOnScreen < maximumInstancesOnScreen)
        {
            StartCoroutine(Activate());
            this.triggered = true;
        }
    }

    IEnumerator Activate()
    {
        // The offset runs from the obstacle's lane to the player's: with the player in lane 0, the
        // obstacle in lane 1 and a lane width of 3, x is -3.
        var pos = new Vector3((playerMotor.currentLane - (int)obstacle.lane) * playerMotor.laneWidth, 0f, 0f);
        lightningGroupTrans.localPosition = pos;

        // The wait shrinks as the player speeds up: at speed 20 it is 5 / 20 = 0.25 s.
        yield return Yielders.Get(5f / playerMotor.speed);

        lightningGroup.SetActive(true);
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransformAndForget("lightningCrackle", lightningGroupTrans);
        playerMotor.PlayLookback((Lane)playerMotor.currentLane);

        instancesOnScreen++;
        onScreen = true;

        yield return Yielders.Get(1f);

        // After one second on show, the group slides over one second to a local Z of 2.5 times the
        // speed, 50 at speed 20, and Deactivate runs on completion.
        LeanTween.moveLocalZ(lightningGroup, playerMotor.speed * 2.5f, 1f).setOnComplete(Deactivate);
    }

    void Deactivate(object obj)
    {
        lightningGroup.SetActive(false);
        MasterAudio.StopAllSoundsOfTransform(lightningGroupTrans);
        if(onScreen)
        {
            instancesOnScreen--;
        }
        onScreen = false;
    }
}
