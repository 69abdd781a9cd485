/*
 * Spawns prop items onto queued level modules, spacing them a random number of modules apart.
 * Awake fills an object pool for each prefab and clamps the spacing range. PopulateNewModule walks
 * moduleQueue and counts modules since the last prop. When that count reaches everyNthModule, it
 * puts random prefabs on random active lane points and then empties the queue. moduleSinceLastItem
 * and everyNthModule are fields, so the spacing carries over from one batch of modules to the
 * next.
 */
using UnityEngine;

public class PropManager : WorldItemManager
{	
	public int maxItemsPerLane = 1;
	public int maxItemsOnModule = 1;
    public int everyNthModuleMin = 1;
    public int everyNthModuleMax = 1;

    /// <summary>
    /// The current gap in modules. It is drawn inclusively from the min to max range and drawn
    /// again after every placed item.
    /// </summary>
    private int everyNthModule = 1;
    private int moduleSinceLastItem = 1;

	public override void Awake()
	{
		base.Awake();

		for(int i = 0; i < itemPrefabs.Count; i++)
		{
			CreateObjectPool(itemPrefabs[i], Singlet<LevelBuilder>.Instance.modulesOnScreen, true, true);
		}

        // A zero minimum becomes 1, and the maximum is raised to at least the minimum, because the
        // integer Random.Range excludes its upper bound. For example, min 2 and max 4 picks 2, 3
        // or 4.
        if (everyNthModuleMin == 0)
        {
            everyNthModuleMin = 1;
        }
        if (everyNthModuleMax < everyNthModuleMin)
        {
            everyNthModuleMax = everyNthModuleMin;
        }
        everyNthModule = Random.Range(everyNthModuleMin, everyNthModuleMax + 1);
	}

    private void Start()
    {
        delayLoading = 0.166f;
    }
	
	public override WorldItem Add(Transform parentModule, 
								  WorldItem item,
								  Vector3 position, 
								  Quaternion rotation, 
								  bool createInstance = true)
	{
		//without a parent, use the most recently queued module
		if(!parentModule)
		{
			// The code expects moduleQueue to hold at least one module whenever Add is called
			// without a parent.
			parentModule = moduleQueue[moduleQueue.Count - 1].transform;
		}
						
		return base.Add(parentModule, item, position, rotation, createInstance);
	}
	
	public override void PopulateNewModule()
	{
        for (int i = 0; i < moduleQueue.Count; i++)
        {
            LevelModule m = moduleQueue[i];
            Transform moduleTrans = m.transform;
            // The milestone is placed before the populate and spacing checks, so modules that get
            // no props still receive it.
            PlaceMilestone(m);

            int itemCount = itemPrefabs.Count;

            if (!populate || itemCount == 0)
            {
                continue;
            }

            //should we add an item to this module? or skip it and up the distance for next time
            if (moduleSinceLastItem < everyNthModule)
            {
                moduleSinceLastItem++;
                continue;
            }

            // Converts the queue position into an absolute module number. With modulesLoaded 10
            // and 3 queued modules, i = 0 gives 7 and i = 2 gives 9.
            if (ShouldSkipModule((Singlet<LevelBuilder>.Instance.modulesLoaded - (moduleQueue.Count - i))))
            {
                continue;
            }

            // This break leaves the whole batch, so the remaining queued modules get neither props
            // nor milestones before the queue is cleared.
            if (maxItemsOnModule == 0 || maxItemsPerLane == 0 || itemCount == 0)
            {
                break;
            }

            // The per-lane cap is written back into the field, so the clamp to the module cap
            // persists for later calls.
            maxItemsPerLane = Mathf.Min(maxItemsPerLane, maxItemsOnModule);

            LevelSet levelSet = GetLevelSet(m);

            bool isObstacle = m.obstacle;

            int itemsAdded = 0;
            int itemsAddedLane = 0;
            int randomStart = 0;
            int pointCount = 0;
            PointSet points;
            Point point;
            Lane[] lanes=null;

            if (leftLaneFirst)
            {
                lanes = GetLanes(Lane.Left);
            }
            else
            {
                lanes = GetLanes();
            }

            foreach (Lane l in lanes)
            {
                if (itemsAdded >= maxItemsOnModule)
                {
                    break;
                }

                points = m.Points(l, PathType.Generic);

                if (points == null)
                {
                    continue;
                }
                
                pointCount = points.Count;
                itemsAddedLane = 0;
                randomStart = 0;
                
                // Each pick is drawn from randomStart up to the last point, so picks never move
                // backward. The same point can be drawn again. The loop ends at the lane cap or
                // once a pick lands on the last index. A lane with a single point is never tried.
                while (itemsAddedLane < maxItemsPerLane && randomStart < pointCount - 1)
                {
                    randomStart = Random.Range(randomStart, pointCount);

                    point = points.GetPoint(randomStart);

                    // An inactive or missing point produces no item, and the loop simply draws
                    // again.
                    if (point && point.pointActive)
                    {
                        int itemIndex = Random.Range(0, itemCount);
                        PropItem item = itemPrefabs[itemIndex] as PropItem;

                        //if the module is an obstacle module - fits into the item a road modules only flag or not..
                        if (isObstacle && item.roadModulesOnly || !IsItemAllowedOnLevelSet(item, levelSet))
                        {
                            //go through items until you find one that belongs, if you don't - then don't add anything
                            for (int j = 0; j < itemCount; j++)
                            {
                                // Steps cyclically from the randomly chosen prefab. With 4 prefabs
                                // and a start of 2, it checks 3, 0, 1 and then 2.
                                if (itemIndex >= itemCount - 1)
                                {
                                    itemIndex = 0;
                                }
                                else
                                {
                                    itemIndex++;
                                }

                                item = itemPrefabs[itemIndex] as PropItem;
                                if ((!isObstacle || !item.roadModulesOnly) && IsItemAllowedOnLevelSet(item, levelSet))
                                {
                                    break;
                                }
                            }

                            // If no prefab qualified, item is the last one checked. The lane is
                            // abandoned when that one does not qualify either.
                            if ((isObstacle && item.roadModulesOnly) || !IsItemAllowedOnLevelSet(item, levelSet))
                            {
                                break;
                            }
                        }

                        WorldItem newItem = Add(moduleTrans, itemIndex, point.transform.position + itemOffset, point.transform.rotation);

                        itemsAddedLane++;
                        itemsAdded++;

                        // Any placement restarts the spacing count and draws a new gap, even in
                        // the middle of a module.
                        moduleSinceLastItem = 1;
                        everyNthModule = Random.Range(everyNthModuleMin, everyNthModuleMax + 1);

                        newItem.Init(l, itemIndex);
                    }
                }
            }
        }

		// The queue is cleared so that the same modules are not populated again on the next call.
		moduleQueue.Clear();
	}
}
