/*
 * When a collider tagged Player enters this trigger, it asks the pickup manager to release
 * numberOfItems at this position plus originOffset, rotated into local space, with a fixed spread.
 */
using UnityEngine;

public class ReleasePickupItems : MonoBehaviour {
	public PickupItemManager		pickupItemManager;
	public int						numberOfItems;
	public Vector3 					originOffset = Vector3.zero;
	
	void Start(){
		if(pickupItemManager == null){
			pickupItemManager = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();
		}
	}
	
	
	protected void OnTriggerEnter(Collider hit){
		if(hit.CompareTag("Player")){
			pickupItemManager.Release(transform.position+transform.TransformDirection(originOffset), numberOfItems, new Vector3(3f,2f,3f), hit.transform);		
		}
	}
}
