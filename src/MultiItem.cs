/*
 * Spawns a group of world items through the pickup manager's instancer, at offsets relative to
 * this item. The forward offset is stretched by the player's current speed over base speed. Awake
 * fills in missing WorldItem references from each entry's transform. OnEnable hooks Populate to
 * OnPopulate, and Populate unhooks itself, so each enable spawns one batch. OnDisable deactivates
 * the spawned instances, returns them to the pickup manager and clears the array.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class MultiItem : WorldItem {
	[System.Serializable]
	public class AnItem {
		public Transform item;
		public WorldItem worldItem;
		public Vector3 position;
	}
	public AnItem[] items;
	public float speedMultiplier = 1;

	private float characterSpeed;
	WorldItem[] instances;
	private GameState gameState;
	private PickupItemManager pickupManager;

	protected override void Awake(){
		base.Awake();
		gameState = Singlet<GameState>.Instance;
		characterSpeed = gameState.playerMotor.speed;

		GameObject pickupObject = GameObject.FindGameObjectWithTag("PickupItemManager");
		if(pickupObject != null){
			pickupManager = pickupObject.GetComponent<PickupItemManager>();
		}

		for(int i = 0; i < items.Length; i++){
			if(items[i].worldItem == null){
				items[i].worldItem = items[i].item.GetComponent<WorldItem>();
			}
		}
	}

	void OnEnable(){
		// Removing before adding keeps Populate from being subscribed twice if the object is
		// re-enabled before it runs.
		pickupManager.OnPopulate -= Populate;
		pickupManager.OnPopulate += Populate;
	}
	
	void Populate(){
		pickupManager.OnPopulate -= Populate;

		characterSpeed = gameState.playerMotor.speed;
		speedMultiplier = characterSpeed / gameState.playerMotor.baseSpeed;

		instances = new WorldItem[items.Length];

		Quaternion localRotate = transform.rotation;
		for(int i = 0; i != items.Length; i++){
			if(items[i].item != null){
				Vector3 position = items[i].position;
				// Example: speed 15 and base speed 10 give a multiplier of 1.5, so a local z of 4
				// becomes 6 before conversion to world space.
				position.z *= speedMultiplier;
				position = transform.TransformPoint(position);
				instances[i] = pickupManager.instancer.
					CreateInstance(items[i].worldItem, position, localRotate);
				instances[i].gameObject.layer = 10;
				WorldItem instItem = instances[i].GetComponent<WorldItem>();
				if(instItem != null){
					instItem.parentModule = null;
				}
			}
		}//End for
	}
	
	void Unparent(){
		for(int i = 0; i != instances.Length; i++){
			instances[i].transform.SetParent(null, true);
		}//End for
	}

	protected override void OnDisable(){
		base.OnDisable();
		if(pickupManager != null)
			pickupManager.OnPopulate -= Populate;
		if(instances == null)
			return;
		for(int i = 0; i != instances.Length; i++){
			if(instances[i] != null){
				instances[i].gameObject.SetActive(false);
				pickupManager.Remove(instances[i]);
			}
		}//End for
		instances = null;
	}
}
