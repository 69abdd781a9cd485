/*
 * When the player first enters after each enable, and sync moves are enabled but none is running,
 * spawns the assigned flyer into the module two ahead of the player's current one and sets it up
 * to swoop in under physics. The obstacle manager found by tag in Start adds the flyer turned 180
 * degrees from that module; the flyer then gets gravity, has its collider disabled and its
 * SyncMove switched on, and is placed five units back along this trigger's forward axis.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Flyer synchronous move trigger
/// </summary>
public class FlyerSyncMoveTrigger : MonoBehaviour 
{
    public Obstacle flyer;
    
    private ObstacleManager obstacleManager;
    private CharacterMotor playerMotor;
    private bool triggered;
    protected Transform transform;
	
	// Use this for initialization
	void Start () 
    {
        playerMotor = Singlet<GameState>.Instance.playerMotor;
        obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
        transform = gameObject.transform;
	}
	
	void OnEnable()
	{
	    triggered = false;
	}
	
	void OnTriggerEnter (Collider other) 
    {
        if(!triggered && other.CompareTag("Player"))
        {
            // The triggered flag is set below even when these conditions fail, so a rejected entry
            // still uses up the trigger until it is re-enabled.
            if(playerMotor.state.syncMoveEnabled && !playerMotor.state.syncMoveActive && flyer!=null)
            {
				// get the new parent transform
				LevelModule parent = Singlet<LevelBuilder>.Instance.activeModules[playerMotor.currentModuleIndex + 2];
				Transform t = parent.transform;

				if(Debug.isDebugBuild)
					Debug.Log("Release the Flyer!");

                Obstacle fly = (Obstacle)obstacleManager.Add(t, flyer, Vector3.zero, Quaternion.Euler(t.rotation.eulerAngles + new Vector3(0, 180, 0)), true);
                FlyerAnimator flyAnimator = fly.GetComponent<FlyerAnimator>();
                Rigidbody body = fly.GetComponent<Rigidbody>();
                body.isKinematic = false;
                body.useGravity = true;
                flyAnimator.animator.applyRootMotion = false;
                flyAnimator.animator.Play("syncFlyerEnterSwoop");

                fly.GetComponent<Collider>().enabled = false;
                SyncMove s = fly.GetComponent<SyncMove>();
                if(s != null)
                {
                    s.enabled = true;
                    s.syncMoveActive = true;
                }
                flyAnimator.sliding = true;
                flyAnimator.targetMark.gameObject.SetActive(false);
                fly.transform.position = transform.position - transform.forward * 5;
            }
            triggered = true;
        }
	}
}
