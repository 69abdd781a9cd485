/*
 * Places obstacles from allowedObstacles across lanes when this module finishes loading. OnEnable
 * subscribes to the level builder's OnModuleLoaded event. The handler unsubscribes on its first
 * call, whichever module that call reports, and places obstacles only when it reports this one. It
 * puts one obstacle in the pickup manager's current lane. Each other lane then gets one on a coin
 * flip until maxBridges is reached, and those lanes are recorded in the obstacle manager's leak
 * tables.
 */
using UnityEngine;

public class MultiBridgeModule : MonoBehaviour {
	public LevelModule levelModule;
	public int maxBridges = 2;
	public WorldItem[] allowedObstacles;
	public Transform[] placementPoints;

	private PickupItemManager pickupItemManager;
	
	void Awake(){
		if(levelModule == null){
			levelModule = GetComponent<LevelModule>();
		}
		pickupItemManager = GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>();
	}

	void OnEnable () {
		Singlet<LevelBuilder>.Instance.OnModuleLoaded += OnModuleLoadedHandler;
	}
	
	void OnDisable () {
		if(Singlet<LevelBuilder>.IsReady())
			Singlet<LevelBuilder>.Instance.OnModuleLoaded -= OnModuleLoadedHandler;
	}

	void OnModuleLoadedHandler (LevelModule module) {
		Singlet<LevelBuilder>.Instance.OnModuleLoaded -= OnModuleLoadedHandler;
		if(module.transform == this.transform){

			ObstacleManager obstacleManager = Singlet<GameState>.Instance.gameManager.obstacleManager;

			int totalBridges = 0;
			int numObstacles = allowedObstacles.Length;
			
			if(numObstacles > 0){
				obstacleManager.Add(levelModule, allowedObstacles[Random.Range(0, numObstacles)], 
				                          pickupItemManager.currentLane, 0, true);
				totalBridges++;

				// Lane values are treated as consecutive integers starting at -1, so loop index i
				// maps to lane i-1; three values give lanes -1, 0 and 1.
				int numOptions = System.Enum.GetValues(typeof(Lane)).Length;

				// With maxBridges of 1, only the current-lane obstacle is placed.
				if(totalBridges != maxBridges){
					for(int i = 0; i < numOptions; i++){
						if(i-1 == (int)pickupItemManager.currentLane)
							continue;
						Lane placementLane = (Lane)(i-1);
						if(Random.Range(0, 2) == 0){
							Obstacle randomIndex = (Obstacle)allowedObstacles[Random.Range(0, numObstacles)];
							obstacleManager.Add(levelModule, randomIndex, placementLane, 0, true);
							totalBridges++;

							// Records the extra lane and its obstacle in the obstacle manager's
							// per-lane leak tables.
							obstacleManager.leakPoints[placementLane] = 4;
							obstacleManager.leakObstacles[placementLane] = randomIndex;

							if(totalBridges == maxBridges){
								break;
							}
						}
					}
				}

				if(totalBridges == 0){
					Lane lane = (Lane)(Random.Range(0, numOptions) - 1);
					Obstacle randomIndex = (Obstacle)allowedObstacles[Random.Range(0, numObstacles)];
					obstacleManager.Add(levelModule, randomIndex, lane, 0, true);
					obstacleManager.leakPoints[lane] = 4;
					obstacleManager.leakObstacles[lane] = randomIndex;
				}
			}
		}
	}
}
