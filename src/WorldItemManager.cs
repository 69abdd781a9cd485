/*
 * Creates, tracks and recycles the items placed on level modules. When the LevelBuilder reports a
 * loaded module, the module is queued, and PopulateNewModule places any milestone due and then
 * spreads the first prefab along each lane's points. Every placed item is recorded in loadedItems,
 * with its parent module at the same index of itemParents, and every removal path returns items to
 * the instancer and deletes the pair together. Items that may follow the level forward are also
 * kept in advancingItems until they are removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class WorldItemManager : MonoBehaviour 
{
	public List<WorldItem>          itemPrefabs = new List<WorldItem>();
    public ItemMilestone[]			milestones;
	public bool						leftLaneFirst;
    public float                    delayLoading;
	/// <summary>
	/// Incremented once per item placed by the Add overloads and reset by ResetItems.
	/// </summary>
	public int 						itemsGenerated = 0; //total number

    public bool                     pooling { get; protected set; }
    public virtual int              poolSize { get; protected set; }
	public Instancer<WorldItem>		instancer;
	public Vector3					itemOffset;
	public CharacterMotor			playerMotor;
    public bool                     populate = true;
	/// <summary>
	/// Parallel to itemParents: index i of each list describes the same item, which the removal and
	/// lookup methods rely on.
	/// </summary>
	public List<WorldItem>		loadedItems = new List<WorldItem>();
	public List<Transform>		itemParents = new List<Transform>();
	public List<LevelModule>		moduleQueue = new List<LevelModule>();
	/// <summary>
	/// Number of instances pooled per prefab, used by CreateObjectPool when skipIfPooled is set.
	/// </summary>
	public Dictionary<WorldItem, int>	pooledObjects = new Dictionary<WorldItem, int>();
	public List<WorldItem> advancingItems = new List<WorldItem>();

	//Skips
	public List<int> skipModules = new List<int>();

	public virtual void Awake()
	{
		// Falls back to an instancer built with a null argument when none is assigned.
		if(instancer == null)
			instancer = new Instancer<WorldItem>(null);

		for (int i = 0; i < milestones.Length; i++)
		{
			if (milestones[i].worldItem == null && milestones[i].item != null)
				milestones[i].worldItem = milestones[i].item.GetComponent<WorldItem>();
            // Milestones flagged isInstance reuse this scene object rather than a copy, so it
            // stays hidden until placed.
            if (milestones[i].isInstance)
                milestones[i].item.gameObject.SetActive(false);
		}

        // The player is looked up by its Player tag and its CharacterMotor.
        playerMotor = GameObject.FindGameObjectWithTag("Player").GetComponent<CharacterMotor>();
		NotificationCenter.DefaultCenter.AddObserver(this, "FirstModuleUnloaded");
	}

    protected virtual void OnEnable()
    {
        // Unsubscribing first keeps repeated enables from registering the handler twice.
        Singlet<LevelBuilder>.Instance.OnModuleLoaded -= NewModuleLoaded;
        Singlet<LevelBuilder>.Instance.OnModuleLoaded += NewModuleLoaded;
    }

    protected virtual void OnDisable()
    {
        // Only touches the LevelBuilder singleton when it reports ready.
        if (Singlet<LevelBuilder>.IsReady())
            Singlet<LevelBuilder>.Instance.OnModuleLoaded -= NewModuleLoaded;

        // Drops any PopulateNewModule call still scheduled by NewModuleLoaded.
        CancelInvoke();
    }

	//Pooling
	public virtual WorldItem[] CreateObjectPool(WorldItem obj, int count = 1, bool skipIfPooled = false, bool delayDeactivate = true)
	{
		int pooledCount = 0;
		// With skipIfPooled, only the shortfall is created: 3 pooled and 5 requested creates 2,
		// while 5 pooled returns null and creates none. Otherwise the full count is added on top.
		if (pooledObjects.TryGetValue (obj, out pooledCount))
		{
			if (skipIfPooled) {
				if (pooledCount < count) {
					count -= pooledCount;
				} else {
					return null;
				}
			}

			pooledObjects [obj] += count;
		} else {
			pooledObjects.Add (obj, count);
		}

		poolSize += count;
        // Stays true until the first item is deactivated one frame later, or is cleared at once
        // when deactivation is not delayed.
        pooling = true;

        WorldItem[] items;

        if (delayDeactivate)
        {
            // The instancer receives the inverse of delayDeactivate as its third argument; here
            // the coroutine switches the first item off one frame later and the loop switches the
            // rest off at once.
            items = instancer.CreateObjectPool(obj, count, !delayDeactivate);

            if (items == null)
                return null;

            StartCoroutine(Deactivate(items[0]));

            for (int i = 1; i < items.Length; i++)
                items[i].go.SetActive(false);
        }
        else
        {
            items = instancer.CreateObjectPool(obj, count, !delayDeactivate);
            pooling = false;
        }

        return items;
	}

    IEnumerator Deactivate(WorldItem[] objs)
    {
        yield return null;

        for (int i = 0; i < objs.Length; i++)
            objs[i].go.SetActive(false);

        pooling = false;
    }

    IEnumerator Deactivate(WorldItem obj)
    {
        // Waits one frame before switching the object off.
        yield return null;

        obj.go.SetActive(false);

        pooling = false;
    }

    public virtual void Add(Transform parentModule, List<Transform> levelPoints, int index, Vector3 offset, int minCount, int maxCount, int startAt = 0)
	{
		Add(parentModule, levelPoints.ToArray(), index, offset, minCount, maxCount, startAt);
	}

	public virtual void Add(Transform parentModule, Transform[] levelPoints, int index, Vector3 offset, int minCount, int maxCount, int startAt = 0)
	{
        // Random.Range on ints excludes the upper bound, so startAt lands between startAt and the
        // last point, and count lands between minCount and maxCount inclusive.
        startAt = UnityEngine.Random.Range(startAt, levelPoints.Length);
        int count = UnityEngine.Random.Range(minCount, maxCount + 1);

        // Clamps to the points left: 10 points, start 7 and count 6 yield items on points 7, 8 and
        // 9.
        if (startAt + count > levelPoints.Length)
            count = (levelPoints.Length - startAt);

		for (int i = startAt; i < startAt + count; i++) {
			Add (parentModule, index, levelPoints[i].position + offset, Quaternion.identity);
		}
	}

	public virtual WorldItem Add(Transform parentModule, int index, Vector3 position, Quaternion rotation)
	{
		return Add(parentModule, itemPrefabs[index], position, rotation);
	}

	public virtual WorldItem[] Add(Transform parentModule, int index, Vector3 position, Quaternion rotation, int count, bool createInstance = true)
	{
        return Add(parentModule, itemPrefabs[index], position, rotation, count, createInstance);
	}

	public virtual WorldItem Add(Transform parentModule, WorldItem item, Vector3 position, Quaternion rotation, bool createInstance = true)
	{
		WorldItem newItem = null;

        // Without an instance, the given object itself is reused, activated and moved into place.
        if (createInstance)
        {
            newItem = instancer.CreateInstance(item, position, rotation);
        }
        else
        {
            newItem = item;
            newItem.gameObject.SetActive(true);
            newItem.transform.position = position;
            newItem.transform.rotation = rotation;
        }

		newItem.parentModule = parentModule;
		// The item's own offset is added on top of the placement, in local space.
		newItem.transform.localPosition += newItem.offset;
		loadedItems.Add(newItem);
		itemParents.Add(parentModule);

        if (newItem.CanAdvanceParent())
        {
            advancingItems.Add(newItem);
        }

		itemsGenerated++;

		return newItem;
	}

	public virtual WorldItem[] Add(Transform parentModule, WorldItem item, Vector3 position, Quaternion rotation, int count, bool createInstance = true)
	{
		WorldItem[] newItems;

        if(createInstance)
		    newItems = instancer.CreateInstance(item, position, rotation, count);
        else
        {
            // Without an instance, only the one given object is placed, whatever count is.
            newItems = new WorldItem[1];
            newItems[0] = item;
            newItems[0].transform.position = position;
            newItems[0].transform.rotation = rotation;
        }

		for (int i = 0; i < newItems.Length; i++) {
            if (!createInstance && !newItems[i].go.activeSelf)
            {
                newItems[i].go.SetActive(true);
            }
            newItems[i].parentModule = parentModule;
			newItems[i].transform.localPosition += newItems[i].offset;
			loadedItems.Add(newItems[i]);
			itemParents.Add(parentModule);

            if (newItems[i].CanAdvanceParent())
            {
                advancingItems.Add(newItems[i]);
            }
			itemsGenerated++;
		}

		return newItems;
	}

	protected virtual WorldItem GetItemByName(string name)
	{
		for (int i = 0; i < itemPrefabs.Count; i++)
        {
            if (itemPrefabs[i].name == name)
			{
				return itemPrefabs[i];
			}
		}

		return null;
	}

	//Removal by index
	public virtual void Remove(int startIndex, int endIndex)
	{
		// Both ends are inclusive; walking backwards keeps lower indices valid as entries are
		// removed.
		for (int i = endIndex; i >= startIndex; i--)
        {
			Remove(i);
		}
	}

	public virtual void RemoveRange(int startIndex, int count)
	{
        int max = startIndex + count - 1;
        // Each item leaves advancingItems and goes back to the instancer before both parallel
        // lists drop the whole range at once.
        for (int i = startIndex; i <= max; i++)
        {
            RemoveFromAdvance(loadedItems[i]);
            instancer.Add(loadedItems[i]);
        }

        loadedItems.RemoveRange(startIndex, count);
        itemParents.RemoveRange(startIndex, count);
	}

	public virtual void Remove(int index)
	{
        // Returns the item to the instancer, then removes the same index from both parallel lists.
        RemoveFromAdvance(loadedItems[index]);
        instancer.Add(loadedItems[index]);
        loadedItems.RemoveAt(index);
		itemParents.RemoveAt(index);
	}

	//Removal by item
	public virtual void Remove(WorldItem[] objs)
	{
		for (int i = 0; i < objs.Length; i++) {
			Remove(objs[i]);
		}
	}

	public virtual void Remove(List<WorldItem> objs)
	{
		for (int i = 0; i < objs.Count; i++) {
			Remove(objs[i]);
		}
	}

	public virtual void Remove(WorldItem obj)
	{
		// Items not tracked here are ignored.
		var index = loadedItems.IndexOf(obj);

		if (index != -1) {
			Remove(index);
		}
	}

	public virtual void Remove(Transform obj)
	{
		var index = loadedItems.IndexOf(obj.GetComponent<WorldItem>());

		if (index != -1) {
			Remove (index);
		}
	}

	//Removal by parent
	public virtual void RemoveByParent(Transform parent)
	{
		// Walks backwards so removing an entry does not shift entries still to be checked.
		for (int i = itemParents.Count - 1; i >= 0; i--)
        {
			if (itemParents[i] == parent) {
				Remove(i);
			}
		}
	}

	public virtual void RemoveByParent(int parentIndex)
	{
		// The argument is used as a list position, and the single entry there is removed if it
		// exists.
		if (itemParents.Count > parentIndex)
			Remove(parentIndex);
	}

	public virtual void RemoveConsecutiveByParent(Transform parent)
	{
		var startIndex = -1;
		var count = 0;

		// Finds the first run of entries with this parent and stops at the first different one:
		// parents A, A, B, A with A removes entries 0 and 1 and keeps the last A.
		for (int i = 0; i < itemParents.Count; i++) {
			if (startIndex != -1) {
				if (itemParents[i] == parent) {
					count++;
				} else {
					break;
				}
			} else {
				if (itemParents[i] == parent) {
					startIndex = i;
					count++;
				}
			}
		}

		if (count != 0)
			RemoveRange(startIndex, count);
	}

	//Helpers - Generation
	public virtual void NewModuleLoaded(LevelModule module)
	{
		moduleQueue.Add(module);

        // Populates at once when there is no delay or while fewer modules are loaded than fit on
        // screen; otherwise it populates after delayLoading seconds.
        if (Mathf.Approximately(delayLoading, 0f) || Singlet<LevelBuilder>.Instance.modulesLoaded < Singlet<LevelBuilder>.Instance.modulesOnScreen)
            PopulateNewModule();
        else
            Invoke("PopulateNewModule", delayLoading);
	}

	public virtual void PopulateNewModule()
	{
		// Drains the whole queue, so a scheduled call that finds it already emptied does nothing.
		for (int i = 0; i < moduleQueue.Count; i++)
        {
            LevelModule module = moduleQueue[i];
            // Milestones are placed for every queued module, even one that is skipped or while
            // populate is off.
            PlaceMilestone(module);

            // Numbers queue entry i by counting back from the newest loaded module: with 10 loaded
            // and 2 queued, entries 0 and 1 check 8 and 9.
            if (ShouldSkipModule((Singlet<LevelBuilder>.Instance.modulesLoaded - (moduleQueue.Count - i))))
                continue;

			if (!populate || itemPrefabs.Count == 0)
				continue;

            Lane[] lanes = null;

            if(leftLaneFirst)
                lanes = GetLanes(Lane.Left);
            else
                lanes = GetLanes();

            foreach (Lane lane in lanes)
            {
                var points = module.Points(lane, PathType.Generic);

                if (points != null)
                {
                    // Places the first prefab on 4 to 20 consecutive points from a random start,
                    // or fewer when the lane runs out.
                    Add(moduleQueue[i].transform, points.GetPointTransforms(), 0, itemOffset, 4, 20, 0);
                }
            }           
		}

		moduleQueue.Clear();
	}

    protected virtual void FirstModuleUnloaded()
	{
		// Removes the first run of items parented to the module the LevelBuilder reports as last
		// inactive.
		RemoveConsecutiveByParent(Singlet<LevelBuilder>.Instance.GetLastInactiveModule().transform);
	}

    /// <summary>
    /// Gets the lanes starting from the player's lane in this specific order: player's starting lane, one next to the starting lane, and finally the lane on the opposite side of his first lane
    /// </summary>
    protected Lane[] GetLanes(Lane startingLane)
    {
        Lane[] lanes = new Lane[3];
        lanes[0] = startingLane;

        // Orders produced: Left gives Left, Center, Right; Right gives Right, Left, Center; any
        // other lane comes first, followed by Left, then Right.
        if (lanes[0] == Lane.Left)
        {
            lanes[1] = Lane.Center;
            lanes[2] = Lane.Right;
        }
        else if (lanes[0] == Lane.Right)
        {
            lanes[2] = Lane.Center;
            lanes[1] = Lane.Left;
        }
        else
        {
            lanes[2] = Lane.Right;
            lanes[1] = Lane.Left;
        }

        return lanes;
    }

    /// <summary>
    /// Gets the lanes starting from the player's lane in this specific order: player's lane, the lane next to the his lane, and finally the lane on the opposite side of his lane
    /// </summary>
    protected Lane[] GetLanes()
    {
        // The player's current lane is cast straight to Lane.
        return GetLanes((Lane)playerMotor.currentLane);
    }

	protected void ActivateAllPoints(PathType typeOfPath)
	{
		LevelModule module = Singlet<LevelBuilder>.Instance.GetLastLoadedModule().GetComponent<LevelModule>();

		ActivateAllPoints(module, typeOfPath);
	}

	protected void ActivateAllPoints(LevelModule module, PathType typeOfPath)
	{
        module.ActivateAllPoints(typeOfPath);
	}

	protected virtual bool PlaceMilestone(LevelModule module = null)
	{
		// Nothing is placed when no milestones exist or no module has loaded yet.
		if (milestones.Length == 0 || Singlet<LevelBuilder>.Instance.modulesLoaded == 0)
			return false;

		PointSet points;
		int index;
		bool placedMilestone = false;

		for (int i = 0; i < milestones.Length; i++)
		{
			if (milestones[i].item == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("No milestone item is specified. It is null. Needs an object.");
			}
			else if (Singlet<LevelBuilder>.Instance.modulesLoaded - 1 == milestones[i].moduleNumber)
			{
				// Only milestones whose moduleNumber equals modulesLoaded minus one are placed,
				// each on its own lane.
				points = module.Points(milestones[i].lane, PathType.Generic);
				if (points != null)
				{
					index = milestones[i].pointIndex;
					// An out-of-range point index, such as -1, is replaced by a random valid
					// point.
					if (index < 0 || index >= points.Count)
						index = UnityEngine.Random.Range(0, points.Count);
                    
                    // placedMilestone holds the result of the last matching milestone; isInstance
                    // milestones place the scene object itself.
                    placedMilestone = AddMilestone(module, milestones[i].lane, index, milestones[i].worldItem, milestones[i].forcePlacement, !milestones[i].isInstance);
				}
			}
		}

		return placedMilestone;
	}

	public virtual bool AddMilestone(LevelModule module, Lane lane, int pointIndex, WorldItem item, bool forcePlacement = false, bool createInstance = true)
	{
		var points = module.Points(lane, PathType.Generic);
		Transform point = points.GetPointTransform(pointIndex);
		Point p = points.GetPoint (pointIndex);
		// Inactive points are skipped unless placement is forced.
		if (p.pointActive || forcePlacement) {
			// The position combines the point, the manager's itemOffset and the item's offset; the
			// item is then initialised with its lane and point.
			WorldItem worldObj = Add (module.transform, item, point.position + itemOffset + item.GetComponent<WorldItem>().offset, point.rotation, createInstance);
			worldObj.Init(lane, pointIndex);
            return true;
		}
        return false;
	}

	//Helpers - function
	public Instancer<WorldItem> GetInstancer()
	{
		return instancer;
	}

	public virtual WorldItem[] GetLoadedItems(Transform parent)
	{
		List<WorldItem> l = new List<WorldItem>();

		// Collects every item with this parent, in list order.
		for (int i = 0; i < itemParents.Count; i++)
        {
			if (itemParents[i] == parent) {
				l.Add(loadedItems[i]);
			}
		}

		return l.ToArray();
	}

	public virtual WorldItem[] GetConsecutiveLoadedItems(Transform parent)
	{
		bool startedItems = false;

		List<WorldItem> l = new List<WorldItem>();

		// As in RemoveConsecutiveByParent, only the first run of matching parents is returned.
		for (int i = 0; i < itemParents.Count; i++)
        {
			if (itemParents[i] == parent) {
				l.Add(loadedItems[i]);
				startedItems = true;
			} else if (startedItems) {
				break;
			}
		}

		return l.ToArray();
	}

	public virtual LevelSet GetLevelSet(LevelModule module)
	{
		// Modules that switch sets are classed by their previous set; the set number is shifted by
		// one, so set 2 gives LevelSet value 3.
		if (module.moduleSetSwitch)
		{
			return (LevelSet)(module.previousModuleSetNumber + 1);
		}

		return (LevelSet)(module.moduleSetNumber + 1);
	}

	public virtual bool IsItemAllowedOnModule(WorldItem item, LevelModule module)
	{
		LevelSet module_ls = GetLevelSet(module);

		return IsItemAllowedOnLevelSet(item, module_ls);
	}

	public virtual bool IsItemAllowedOnLevelSet(WorldItem item, LevelSet ls)
	{	
		// Allowed only when belongsTo contains every bit of ls: belongsTo 0110 allows 0010 but not
		// 0011.
		if ((item.belongsTo & ls) == ls)
		{
			return true;
		}
        
		return false;
	}

	public virtual bool ShouldSkipModule(int moduleNumber)
	{
		return skipModules.Contains(moduleNumber);
	}

    public virtual void StartPopulating()
    {
        populate = true;
    }

    public virtual void StopPopulating()
    {
        populate = false;
    }

	//Advancing
	public virtual void AdvanceItem(WorldItem worldItem)
	{
		// parentModule is changed even when the item is not tracked here.
		worldItem.parentModule = Singlet<LevelBuilder>.Instance.GetLastLoadedModule().transform;
		int index = loadedItems.IndexOf(worldItem);

		if (index == -1)
			return;
		
		// The pair moves to the end of both lists with the new parent, keeping the lists parallel.
		loadedItems.RemoveAt(index);
		itemParents.RemoveAt(index);

		loadedItems.Add(worldItem);
		itemParents.Add(worldItem.parentModule);
	}

    public virtual void AdvanceItem(Transform itemTransform)
	{
        WorldItem worldItem = itemTransform.GetComponent<WorldItem>();
        // Same as the WorldItem overload, looking the item up from the transform.
        worldItem.parentModule = Singlet<LevelBuilder>.Instance.GetLastLoadedModule().transform;
		int index = loadedItems.IndexOf(worldItem);

		if (index == -1)
			return;
		
		loadedItems.RemoveAt(index);
		itemParents.RemoveAt(index);

		loadedItems.Add(worldItem);
        itemParents.Add(worldItem.parentModule);
    }

    public virtual void AdvanceItems()
    {
        // Each eligible item moves to the newest module and counts one step; items at their limit
        // stay in the list but are skipped.
        for(int i = 0; i < advancingItems.Count; i++)
        {
            if(advancingItems[i].CanAdvanceParent())
            {
                AdvanceItem(advancingItems[i]);
                advancingItems[i].AdvanceParent();
            }
        }
    }

    public virtual void RemoveFromAdvance(Transform itemTransform)
    {
        // Looks for the WorldItem on the transform or its children.
        RemoveFromAdvance(itemTransform.GetComponentInChildren<WorldItem>());
    }

    public virtual void RemoveFromAdvance(WorldItem worldItem)
    {
        // The advance count is reset only for items that were in the list.
        if(advancingItems.Remove(worldItem))
        {
            worldItem.ResetParentAdvanceCount();
            if(Debug.isDebugBuild)
                Debug.Log(worldItem.name + " REMOVED from Advancing");
        }
    }

    public virtual void RemoveFromAdvance(int index)
    {
        // Indices past the end are ignored.
        if(index < advancingItems.Count)
            advancingItems.RemoveAt(index);
    }

    public virtual void ResetItems()
    {
        // Returns every loaded item to the instancer before the counter and queues are cleared.
        RemoveAll();
        itemsGenerated = 0;
        moduleQueue.Clear();
        advancingItems.Clear();
    }

    public virtual void RemoveAll()
    {
        // Skips the call when nothing is loaded.
        if(loadedItems.Count != 0)
            RemoveRange(0, loadedItems.Count);
    }
}
