/*
 * Runs a row of sliding security door pairs that shut one pair after another once the player
 * distance trigger fires. OnEnable resets every door to local x 0 with colliders off. It also
 * hooks the distance trigger, the level builder's module-loaded event and, when present, the
 * obstacle's break event. CloseDoors moves the current pair apart along local x to moveDistance,
 * enables its colliders and advances doorIndex after each interval. BreakConsole flags the console
 * and drops the current pair's colliders, which makes the loop slide that pair back to 0. If
 * closing had already finished, BreakConsole restarts CloseDoors for the last pair.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections;

[RequireComponent(typeof(PlayerDistanceTrigger))]
public class MuseumSecurityDoors : MonoBehaviour {
	public Transform[] leftDoors;
	public Transform[] rightDoors;
	public float closingDuration = 2f;
	public float interval = 0.2f;
	public GameObject console;
	public GameObject activeConsole;
	private bool consoleBroken;

	
	public PlayerDistanceTrigger distanceTrigger;
	private int doorIndex;
	private int doorCount;

	private float moveDistance = 1.1f;
	private bool done;

	public Obstacle obstacle;
	
	private Transform trans;

	void Awake(){
		trans = transform;
		if(obstacle == null){
			obstacle = GetComponent<Obstacle>();
		}
	}

	void OnEnable(){
		consoleBroken = false;

		distanceTrigger.enabled = true;
		distanceTrigger.Triggered += HandleTriggered;

		doorIndex = 0;
		doorCount = leftDoors.Length;

		done = false;

		console.SetActive(true);
		activeConsole.SetActive(false);

		for(int i = 0; i < doorCount; i++){
			Vector3 position = leftDoors[i].localPosition;
			position.x = 0;
			leftDoors[i].localPosition = position;

			position = rightDoors[i].localPosition;
			position.x = 0;
			rightDoors[i].localPosition = position;

			leftDoors[i].GetComponent<Collider>().enabled = false;
			rightDoors[i].GetComponent<Collider>().enabled = false;
		}

		Singlet<LevelBuilder>.Instance.OnModuleLoaded += OnModuleLoadedHandler;

		if(obstacle.breakableObstacle != null){
			obstacle.breakableObstacle.OnBreak += BreakConsole;
		}
	}

	void OnDisable() {
		if(obstacle.breakableObstacle != null){
			obstacle.breakableObstacle.OnBreak -= BreakConsole;
		}
		
		if(Singlet<LevelBuilder>.IsReady()){
			Singlet<LevelBuilder>.Instance.OnModuleLoaded -= OnModuleLoadedHandler;
		}
		if(distanceTrigger != null){
			distanceTrigger.Triggered -= HandleTriggered;
			distanceTrigger.enabled = false;
		}
	}

	void HandleTriggered ()
	{
		distanceTrigger.Triggered -= HandleTriggered;
		StartCoroutine(CloseDoors());
	}


	IEnumerator CloseDoors(){
		// Example: 3 pairs, moveDistance 1.1, closingDuration 2 and interval 0.2 give 3.3 / 1.4,
		// about 2.36 units per second. All travel plus the doorCount intervals then adds up to
		// closingDuration.
		float speed = doorCount * moveDistance / (closingDuration - doorCount * interval);
		Vector3 leftPosition = leftDoors[doorIndex].localPosition;
		Vector3 rightPosition = rightDoors[doorIndex].localPosition;
		float curDoorMoveDist = 0;

		if(!consoleBroken){
			console.SetActive(false);
			activeConsole.SetActive(true);

			MasterAudio.PlaySound3DAtTransformAndForget("alarm", trans);
		}
		
		yield return Yielders.Get(interval);
		
		while(true){
			if(consoleBroken){

				// With the console broken, the current pair slides back toward x 0 at the same
				// speed, then snaps to 0, plays the shut sound and ends the loop.
				if(leftPosition.x > 0){
					curDoorMoveDist = speed * Time.deltaTime;
					leftPosition.x -= curDoorMoveDist;
					leftDoors[doorIndex].localPosition = leftPosition;
					rightPosition.x += curDoorMoveDist;
					rightDoors[doorIndex].localPosition = rightPosition;
				} else {
					// close last it
					leftPosition.x = 0;
					leftDoors[doorIndex].localPosition = leftPosition;
					rightPosition.x = 0;
					rightDoors[doorIndex].localPosition = rightPosition;

					MasterAudio.PlaySound3DAtTransformAndForget("musSecDoor", trans, 1f, 1.2f, 0f, "musSecDoorShut");
					break;
				}

			} else {
				if(curDoorMoveDist < moveDistance){

					// The sliding sound plays only when a pair begins moving, while the distance
					// counter is still zero.
					if(curDoorMoveDist == 0){
						MasterAudio.PlaySound3DAtTransformAndForget("musSecDoor", trans, 0.9f, null, 0f, "musSecDoor");
					}
					
					curDoorMoveDist += speed * Time.deltaTime;
					// The left door moves to +distance and the right door to -distance.
					leftPosition.x = curDoorMoveDist;
					leftDoors[doorIndex].localPosition = leftPosition;
					rightPosition.x = -curDoorMoveDist;
					rightDoors[doorIndex].localPosition = rightPosition;
				} else {
					// close it all the way
					leftPosition.x = moveDistance;
					leftDoors[doorIndex].localPosition = leftPosition;
					rightPosition.x = -moveDistance;
					rightDoors[doorIndex].localPosition = rightPosition;
					
					// turn on the collider
					leftDoors[doorIndex].GetComponent<Collider>().enabled = true;
					rightDoors[doorIndex].GetComponent<Collider>().enabled = true;
					
					// reset 
					curDoorMoveDist = 0;
					// After the last pair the loop ends and done is set; otherwise the next pair
					// starts after another interval.
					if(doorIndex >= doorCount - 1){
						MasterAudio.PlaySound3DAtTransformAndForget("musSecDoor", trans, 1f, null, 0f, "musSecDoorShut");
						break;
					} else if(!consoleBroken || doorIndex < doorCount - 2){
						doorIndex++;
						yield return Yielders.Get(interval);	
					}
				}
			}
			yield return null;
		}
		done = true;
	}

	public void BreakConsole () {
		consoleBroken = true;
		// Only the pair at doorIndex loses its colliders; pairs that already finished keep theirs.
		leftDoors[doorIndex].GetComponent<Collider>().enabled = false;
		rightDoors[doorIndex].GetComponent<Collider>().enabled = false;
		if(done){
			StartCoroutine(CloseDoors());	
		}
	}

	/// <summary>
	/// Three times, half a second apart, casts a ray forward from one lane width to the right, at
	/// heights 0.5, 1.0 and 1.5. The ray reaches as far as the player's speed value, and the root
	/// of any hit on layer 11 is removed through the obstacle manager.
	/// </summary>
	private IEnumerator RemoveObstacleAhead(){
		for(int i = 0; i < 3; i++){
			yield return Yielders.Get(0.5f);
			RaycastHit hit;
			if(Physics.Raycast(trans.position + trans.right *
			                        Singlet<GameState>.Instance.playerMotor.laneWidth +
			                   new Vector3(0, (i+1) * 0.5f, 0.0f),
			                   trans.forward, out hit, Singlet<GameState>.Instance.playerMotor.speed,
			                   (1<<11))){
				obstacle.obstacleManager.Remove(hit.transform.root);
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Unhooks on the first module-load event so the clearing runs once per enable.
	/// </summary>
	void OnModuleLoadedHandler(LevelModule module){
		Singlet<LevelBuilder>.Instance.OnModuleLoaded -= OnModuleLoadedHandler;
		StartCoroutine(RemoveObstacleAhead());
	}
	
	/// <summary>
	/// Draws the lowest of those rays in the editor.
	/// </summary>
	void OnDrawGizmos(){
		if(trans != null){
			Vector3 startPos = trans.position + trans.right * 
				Singlet<GameState>.Instance.playerMotor.laneWidth + 
					new Vector3(0, 0.5f, 0.0f);
			Gizmos.DrawLine(startPos, 
			                startPos + trans.forward * 
			                Singlet<GameState>.Instance.playerMotor.speed);
		}
	}
}
