/*
 * Places rare items on queued modules only occasionally. Each RareItem carries its own odds per
 * module, a minimum track distance since its last placement and an appearance cap, and ResetItems
 * clears these counters. NewModuleLoaded passes on to the base only when at least two modules are
 * active and the end of a finite track is not near. PopulateNewModule then tries every rare item
 * on each queued non-obstacle module, uses the first active point it finds from a random start,
 * and clears the queue.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RareItem
{
	public Transform item;
	public WorldItem worldItem;
	/// <summary>
	/// A module passes this check only when Random.Range(0, odds) returns 0. So 10 gives a 1 in 10
	/// chance per module, and values of 1 or less always pass.
	/// </summary>
	public int oddsOfAppearing = 10;
	public int minimumDistanceAppart = 300;
	/// <summary>
	/// Holds the trackLength at the last placement. If the last placement was at 500 with a gap of
	/// 300, the next one needs a trackLength of at least 800.
	/// </summary>
	public float lastLoadedDistance;
	/// <summary>
	/// A value of 0 or less means there is no cap.
	/// </summary>
	public int maximumAppearances = 1;
	public float appearances;
	public Lane preferedLane;
	public bool spawnOnPreferedLaneOnly;
}

public class RareItemManager : WorldItemManager
{

	public 	bool					isActive = true;
	public	List<RareItem> 			rareItems = new List<RareItem>();

	void Start(){
		delayLoading = 0.1f;

		for (int i = 0; i < rareItems.Count; i++)
		{
			// Falls back to the WorldItem component on item when none is assigned in the
			// inspector.
			if (rareItems[i].worldItem == null)
			{
				rareItems[i].worldItem = rareItems[i].item.GetComponent<WorldItem>();
			}
		}
	}
	
	public override void NewModuleLoaded(LevelModule levelModule)
	{
		if (!isActive)
		{
			return;
		}
		
		int activeModules = Singlet<LevelBuilder>.Instance.activeModules.Count;

		// For example, with totalModules 10 the call is skipped once 9 modules are active. A
		// totalModules of 0 turns off this end-of-track check.
		if (activeModules < 2 || (Singlet<LevelBuilder>.Instance.totalModules > 0 && activeModules >= Singlet<LevelBuilder>.Instance.totalModules - 1))
		{
			return;
		}
		
		base.NewModuleLoaded(levelModule);
	}
	
	public override void PopulateNewModule()
	{
		float trackLength = Singlet<LevelBuilder>.Instance.trackLength;

        for (int i = 0; i < moduleQueue.Count; i++)
        {
            LevelModule m = moduleQueue[i];
            Transform moduleTrans = m.transform;
            AdvanceItems();
            PlaceMilestone(m);

            if (!populate || itemPrefabs.Count == 0)
            {
                continue;
            }

            // An obstacle module gets no rare items.
            if (m.obstacle)
            {
                continue;
            }

            Point point;
            PointSet points;

            LevelSet levelSet = GetLevelSet(m);

            //go through the different rare items and see if any should be placed on this module
            for (int j = 0; j < rareItems.Count; j++)
            {
                //check the distance and odds
                if (rareItems[j].lastLoadedDistance + rareItems[j].minimumDistanceAppart > trackLength || (Random.Range(0, rareItems[j].oddsOfAppearing) != 0) || 
                    (rareItems[j].maximumAppearances > 0 && rareItems[j].appearances >= rareItems[j].maximumAppearances))
                {
                    continue;
                }

                //make sure this item belongs on this level set
                if (!IsItemAllowedOnLevelSet(rareItems[j].item.GetComponent<WorldItem>(), levelSet))
                {
                    continue;
                }

                Lane[] lanes;

                //place this into only the prefered lane first or to any lane
                if (rareItems[j].spawnOnPreferedLaneOnly)
                {
                    // Either the preferred lane alone, or every lane GetLanes returns when given
                    // the preferred one.
                    lanes = new Lane[] { rareItems[j].preferedLane };
                }
                else
                {
                    lanes = GetLanes( rareItems[j].preferedLane );
                }

                bool addedItem = false;
                
                foreach(Lane l in lanes)
                {
                    points = m.Points(l, PathType.Generic);

                    if (points == null)
                    {
                        continue;
                    }

                    //start at a random point and pick the first active one from there
                    point = points.GetPoint(Random.Range(0, points.Count)) as Point;

                    while (point)
                    {
                        //add the item
                        if (point.pointActive)
                        {
                            Transform pointTrans = point.transform;
                            Add(moduleTrans, rareItems[j].worldItem, pointTrans.position, pointTrans.rotation);

                            rareItems[j].appearances++;
                            rareItems[j].lastLoadedDistance = trackLength;
                            // Deactivating the point stops a later rare item on the same module
                            // from landing on it.
                            point.pointActive = false;

                            addedItem = true;

                            break;
                        }

                        point = point.nextPoint as Point;
                    }

                    // Each rare item is placed at most once per module, but different rare items
                    // can share a module.
                    if (addedItem)
                    {
                        break;
                    }
                }
            }
        }
	    
		moduleQueue.Clear();
	}

	protected override void FirstModuleUnloaded()
	{
		// When the first module unloads, the items parented under the last inactive module are
		// removed.
		RemoveByParent(Singlet<LevelBuilder>.Instance.GetLastInactiveModule().transform);
	}

	public override void ResetItems()
	{
		base.ResetItems();
		
		// Clearing the distance and appearance counters restarts the gaps and caps for a new run.
		for(int j = 0; j < rareItems.Count; j++)
		{
			rareItems[j].lastLoadedDistance = 0;
			rareItems[j].appearances = 0;
		}
	}
}
