/*
 * Holds the obstacle, pickup and power-up managers, and in Awake finds the first two by tag when
 * they are unassigned.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {
	public ObstacleManager obstacle;
	public PickupItemManager item;
	public PowerUpManager power;
	
	#region Unity Functions
	// Use this for initialization
	void Awake () 
	{
		if(obstacle == null)
			obstacle = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();	
		
		if(item == null)
			item = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	#endregion Unity Functions
}
