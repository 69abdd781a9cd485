using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places one power-up per queued module at a spot clear of obstacles along a generic path, keeping
/// a minimum run distance between power-ups.
/// </summary>
public class PowerUpManager : WorldItemManager {

    public int obstacleBuffer = 2;
	public int minDistanceApart = 100;

    private ObstacleManager obstacleManager;

    public int lastItemDistance = 0;
    public WorldItem lastItemAdded = null;

	private Lane[] lanes;
	private Lane currentLane;

	private bool started = false;

	public bool skipObstacleModules = true;

    public override void Awake() {
        base.Awake();
        // Throws when the scene has no object tagged ObstacleManager.
        obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();

        //Create object pools for each item type
        for (int i = 0; i < itemPrefabs.Count; i++) {
            CreateObjectPool(itemPrefabs[i], 2, true, true);
        }

        //Create object pools for the milestone items
        for (int i = 0; i < milestones.Length; i++) {
            if (!milestones[i].isInstance) {
                CreateObjectPool(milestones[i].worldItem, 1, true, true);
            }
        }
    }

	private void Start () {
		delayLoading = 0.066f;
	}

	public override void NewModuleLoaded(LevelModule levelModule) {
		if (!started) {
			//Skip the first module - it has been set up already
			started = true;
		} else {
			base.NewModuleLoaded(levelModule);
		}
	}

    public override void PopulateNewModule() {
		for (int i = 0; i < moduleQueue.Count; i++) {
	        LevelModule levelModule = moduleQueue[i];
	        Transform parentModule = levelModule.transform;

	        //First place milestone objects on the module
			if (PlaceMilestone(levelModule)) {
				continue;
			}


			if (!populate) continue;

	        if (itemPrefabs.Count == 0) continue;

			//Only place power up items if the last one was a minimum distance away
			if (lastItemDistance + minDistanceApart > (float)Singlet<GameState>.Instance.playStats.distance) continue;

			//Stop populating modules once the level is out of modules
			if (!Singlet<LevelBuilder>.Instance.IsEndless && Singlet<LevelBuilder>.Instance.totalModules-2 <= Singlet<LevelBuilder>.Instance.modulesLoaded) break;

			//Determine which item will be used to populate the module
			int itemIndex = Random.Range(0, itemPrefabs.Count);

			//Skip obstacle modules
            if (skipObstacleModules && levelModule.obstacle == true) {
                continue;
            }
				
			Point point;
			bool emptyAreaFound = false;
			PointSet points;


			//Clear out space around any obstacles in the module
			int bufferSpace = (obstacleBuffer * 2) + 1;
			int placedIndex = 0;
			lanes = GetLanes();
			foreach (Lane lane in lanes) {
				points = levelModule.Points(lane, PathType.Generic);
				
	            if (points == null) continue;

				
	            for (int j = 0; j < points.Count; j++) {
					point = points.GetPoint(j);
	                if (point == null) continue;
				
					placedIndex = 0;
					//Loop through the number of buffer points being looked at--buffer for a single side, plus the obstacle point itself
	                for (; placedIndex < bufferSpace; placedIndex++) {
						//Move to the next point in the set if the buffer contains another obstacle
	                    if (!point.pointActive) break;
						
						//Move to the next point. Ensures that points stay within the bounds of the module
						if (point.nextPoint != null) {
							point = point.nextPoint;
						} else {
							// Running off the end of the path leaves placedIndex short, so no
							// placement happens there.
							break;
						}
					}
					
					//Buffer is cleared
					if (placedIndex == bufferSpace) {
						//Start at the center buffer point for population
						point = points.GetPoint(j+obstacleBuffer);
						lastItemAdded = Add(parentModule, itemIndex, point.transform.position + itemOffset, parentModule.forward);
						lastItemDistance = (int)Singlet<GameState>.Instance.playStats.distance;
						// The chosen point and both of its neighbours are marked taken so later
						// placements keep clear of this item.
						point.pointActive = false;
						point.currentWorldItem = lastItemAdded;
						if (point.previousPoint != null) { point.previousPoint.pointActive = false; }
						if (point.nextPoint != null) { point.nextPoint.pointActive = false; }
						emptyAreaFound = true;
						break;
					}

					// Skips the points already checked; the loop's own j++ adds one more step.
					j += placedIndex+1;
				}
				
				if (emptyAreaFound == true) break;
			}
        }
		moduleQueue.Clear();
    }

    /// <summary>
    /// Adds a power up item to the specified module
    /// </summary>
    private WorldItem Add(Transform parentModule, int index, Vector3 position, Vector3 rotation) {
		WorldItem item = instancer.CreateInstance(itemPrefabs[index], position, Quaternion.identity);
		// The rotation argument is a direction: the item is turned to face along it.
		item.transform.LookAt(position + rotation);
		item.go.SetActive(true);
        item.parentModule = parentModule;
        loadedItems.Add(item);
        itemParents.Add(parentModule);
		itemsGenerated++;

        return item;
    }

	/// <summary>
	/// Adds a milestone item to the specified module on the pre-determined point
	/// </summary>
	public override bool AddMilestone(LevelModule module, Lane theLane, int thePointIndex, WorldItem item, bool forcePlacement = false, bool createInstance = true) {
		// Searches forward from the requested index for a free point, then falls back to searching
		// backwards from that index; fails only when both directions are blocked.
		PointSet pointSet = module.Points(theLane, PathType.Generic);
		Transform point = pointSet.GetPointTransform(thePointIndex);
		Point ourPoint = pointSet.GetPoint(thePointIndex);


		//Verify none of the points are obstacles
		if (!forcePlacement) {
			while (ourPoint != null && !ourPoint.pointActive) {
				ourPoint = ourPoint.nextPoint;
			}

			if (ourPoint == null) {
				ourPoint = point.GetComponent<Point>();
			}

			while (ourPoint != null && !ourPoint.pointActive) {
				ourPoint = ourPoint.previousPoint;
			}

			if (ourPoint == null) {
				return false;
			}
		}


		// With forcePlacement, an obstacle occupying the chosen point is removed before the
		// milestone takes its place.
		if (!ourPoint.pointActive && ourPoint.currentWorldItem != null) {
			ItemType pointItemType = ourPoint.currentWorldItem.itemType;
			if (pointItemType == ItemType.Obstacle) {
				obstacleManager.Remove(ourPoint.currentWorldItem);
			}
		}
		

		Transform milestoneObj = module.transform;
		// The item is placed at the free point that was found, and the flags are written on that point.
		lastItemAdded = Add(milestoneObj, item, ourPoint.transform.position + itemOffset, milestoneObj.rotation, createInstance);
		lastItemAdded.Init(theLane, thePointIndex);
		lastItemDistance = (int)Singlet<GameState>.Instance.playStats.distance;
		ourPoint.currentWorldItem = lastItemAdded;
		ourPoint.pointActive = false;
		if (ourPoint.previousPoint != null) { ourPoint.previousPoint.pointActive = false; ourPoint.previousPoint.currentWorldItem = lastItemAdded; }
		if (ourPoint.nextPoint != null) { ourPoint.nextPoint.pointActive = false; ourPoint.nextPoint.currentWorldItem = lastItemAdded; }
		return true;
	}

    public override void ResetItems() {
		// Makes the next loaded module be skipped again, as it was at the start.
		started = false;
        base.ResetItems();
    }
}
