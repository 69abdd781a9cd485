using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Fills new level modules with pooled obstacles per lane, limits per module, per lane and of
/// blocked lanes, and carries obstacles longer than a module's remaining points into the next
/// module.
/// </summary>
public class ObstacleManager : WorldItemManager
{
    public Obstacle lastLoadedObstacle;

    public System.Action<Obstacle> OnObstacleRemove;
    public System.Action<Obstacle> OnObstacleAdd;

    public int maxPerModule = 1;
    public int maxPerLane = 1;
    public int maxLanesBlocked = 2;

    public int startPointBuffer = 1;
    public int endPointBuffer = 1;

    public bool allowSubPieces = false;

    public LayerMask obstacleLayer = 1 << 11;

    public PickupItemManager pickupItemManager = null;

    /// <summary>
    /// Points per lane still owed to an obstacle that runs past the end of the previous module.
    /// </summary>
    public Dictionary<Lane, int> leakPoints = new Dictionary<Lane, int>();
    /// <summary>
    /// The obstacle that owes those points, per lane.
    /// </summary>
    public Dictionary<Lane, Obstacle> leakObstacles = new Dictionary<Lane, Obstacle>();
    public Dictionary<Lane, int> obstaclesOnLane = new Dictionary<Lane, int>();
    /// <summary>
    /// Next point index to try per lane in the module being filled.
    /// </summary>
    public Dictionary<Lane, int> pointIndexes = new Dictionary<Lane, int>();

    //needed to check for proper lane blocking as dimensions x, y can be > 1
    private Dictionary<Lane, bool> blockedLanes = new Dictionary<Lane, bool>();

    private PointSet pointSet = null;
    private int pointCount = 0;
    private Point[] points;

    /// <summary>
    /// Sum of the heights of tall obstacles in the current module; 3 or more stops further tall
    /// obstacles.
    /// </summary>
    private float blockedLaneValue = 0f;

    private Lane[] lanes;
    private int obstaclesOnModule;

    private LevelModule lastLoadedLevelModule = null;

    private int maxLaneValue;

    private bool started = false;

    public override void Awake()
    {
        base.Awake();

        //initialize dictionaries
        foreach(Lane ln in Enum.GetValues(typeof(Lane)))
        {
            // Every Lane value gets an entry, so indexing these three dictionaries by any lane
            // never throws.
            leakPoints.Add(ln, 0);
            leakObstacles.Add(ln, null);
            pointIndexes.Add(ln, 0);
        }

        // Pool size is modules on screen times max(1, maxPerModule / min(2, prefab count)) with
        // integer division; e.g. 5 modules, maxPerModule 3, 4 prefabs gives 5 * max(3 / 2, 1) = 5.
        int initialPoolSize = Singlet<LevelBuilder>.Instance.modulesOnScreen * Mathf.Max((Mathf.Max(1, maxPerModule) / Mathf.Min(2, Mathf.Max(1, itemPrefabs.Count))), 1);
        if (initialPoolSize < 1) initialPoolSize = 1;

        for (int i = 0; i < itemPrefabs.Count; i++)
        {
            CreateObjectPool(itemPrefabs[i], initialPoolSize, true, true);
        }

        for (int i = 0; i < milestones.Length; i++)
        {
            // Milestones flagged isInstance get no pool here.
            if (milestones[i].isInstance) continue;

            CreateObjectPool(milestones[i].worldItem, 1, true, true);
        }

        lanes = GetLanes(Lane.Left);

        foreach (var ln in lanes)
        {
            obstaclesOnLane.Add(ln, 0);
            blockedLanes.Add(ln, false);
        }

        if (pickupItemManager == null)
        {
            GameObject pickupItemManagerObj = GameObject.FindGameObjectWithTag("PickupItemManager");
            if (pickupItemManagerObj != null)
            {
                pickupItemManager = pickupItemManagerObj.GetComponent<PickupItemManager>();
            }
        }

        // Highest numeric Lane value, used by BlockLane to stop at the last lane.
        maxLaneValue = Mathf.Max((int[])Enum.GetValues(typeof(Lane)));

        NotificationCenter.DefaultCenter.AddObserver(this, "OnRespawn");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnLevelEnd");
    }

    void Start()
    {
        // Overwrites any delayLoading set in the inspector.
        delayLoading = 0.033f;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Pending Invoke calls such as the delayed RemoveAll after a level end are cancelled.
        CancelInvoke(); //do not want the attempted removal of destroyed objects to happen on scene change
    }

    public override WorldItem[] CreateObjectPool(WorldItem obj, int count, bool skipIfPooled, bool delayDeactivate)
    {
        WorldItem[] items = base.CreateObjectPool(obj, count, skipIfPooled, delayDeactivate);

        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Obstacle objectInstance = items[i] as Obstacle;
                if (objectInstance != null)
                {
                    objectInstance.DisableSounds(); //dont want any sounds playing at start of the game
                }
            }
        }

        return items;
    }

    public override void NewModuleLoaded(LevelModule levelModule)
    {
        // ResetItems clears started, so the first module after a reset is skipped as well.
        if (!started) //the first module is already in the world when the ObstacleManager starts so we skip the first call
        {
            started = true;
            return;
        }
        base.NewModuleLoaded(levelModule);
    }

    public override void PopulateNewModule()
    {
        //could be added to the queue in the new module callback with multiple entries...
        //when more than a single entry is added, we need to process it
        for (int q = 0; q < moduleQueue.Count; q++)
        {
            // Counters and blocked lanes are reset per queued module, so limits apply per module.
            lastLoadedLevelModule = moduleQueue[q];

            obstaclesOnModule = 0;
            blockedLaneValue = 0f;

            foreach(var ln in lanes)
            {
                obstaclesOnLane[ln] = 0;
                blockedLanes[ln] = false;
            }

            // Advance must run before the reset lane order and before the leak handling that
            // follows.
            AdvanceItems(); //must advance the items in the respective lanes before populating the module

            if (leftLaneFirst)
            {
                lanes = GetLanes(Lane.Left);
            }
            else
            {
                lanes = GetLanes();
            }

            // A module with an offset does not continue its neighbour, so any leaked obstacles are
            // dropped for every lane.
            if (lastLoadedLevelModule.appliedOffset != Vector3.zero)
            {
                for (int i = 0; i < lanes.Length; i++)
                {
                    if (leakObstacles[lanes[i]] != null)
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("Removing leaked obstacle " + leakObstacles[lanes[i]].name + " because of module offset.");
                        }

                        //room is being made in the module
                        Remove(leakObstacles[lanes[i]]); //remove the obstacle - its too expensive to try and move it...
                    }

                    leakObstacles[lanes[i]] = null;
                    leakPoints[lanes[i]] = 0;
                }
            }

            //handle leaked points first
            Point pt = null;
            for (int i = 0; i < lanes.Length; i++)
            {
                pointIndexes[lanes[i]] = 0;

                if (lastLoadedLevelModule.appliedOffset != Vector3.zero)
                {
                    // An offset module starts placing at point 4 instead of 0.
                    pointIndexes[lanes[i]] = 4; //if the module is moved the player wont have time to react to the module so an additional buffer is given to account for that
                }

                // Lanes with no leak keep the start index set just above.
                if (leakPoints[lanes[i]] <= 0)
                {
                    continue;
                }

                if (Debug.isDebugBuild)
                {
                    Debug.Log("**** Attending to Leaked Points on: " + lastLoadedLevelModule.name + " lane: " + lanes[i] + " for obstacle: " + leakObstacles[lanes[i]].name + " ****");
                }                

                pointSet = lastLoadedLevelModule.Points(lanes[i]);
                if (pointSet == null)
                {
                    continue;
                }

                points = pointSet.GetPoints();
                pointCount = pointSet.Count;

                pt = points[0];

                // A leak can't claim more points than this module has; the rest stays in
                // leakPoints for the next module.
                int toUse = Mathf.Min(leakPoints[lanes[i]], pointCount);

                //if the leak obstacle is deleted or becomes inactive, we need to recount how many points will be leaked to the next module
                bool check = false;
                int j = 0;
                // Every point the leak needs must be free; one taken point means the count no
                // longer fits this module.
                for (j = 0; j != toUse; j++)
                {
                    if (pt == null || !pt.pointActive)
                    {
                        check = true;
                        break;
                    }
                    pt = pt.nextPoint;
                }

                //if we find a point thats not active, the count is off so remove the obstacle and recount the leaked points
                if (check)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("REMOVING OBSTACLE - CHECK FAILED: " + leakObstacles[lanes[i]].name);
                    }

                    Remove(leakObstacles[lanes[i]]);
                    leakObstacles[lanes[i]] = null;
                    leakPoints[lanes[i]] = 0;
                }
                else
                {
                    //count seems to be right - restart the point checker and let the obstacle take the spots required
                    pt = points[0];

                    Obstacle leakObstacle = leakObstacles[lanes[i]].GetComponent<Obstacle>();

                    for (j = 0; j != toUse; j++)
                    {
                        if (pt != null)
                        {
                            pt.pointActive = false;
                            pt.currentWorldItem = leakObstacles[lanes[i]];
                            leakObstacle.AddOccupiedPoint(pt);

                            pt = pt.nextPoint;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Leaves any remainder owed to the following module.
                    leakPoints[lanes[i]] -= j;
                    // Normal placement resumes one point past the last leaked point.
                    pointIndexes[lanes[i]] = j + 1;

                    if (leakObstacles[lanes[i]] != null)
                    {
                        AdvanceItem((leakObstacles[lanes[i]].GetComponent<WorldItem>()));
                    }
                }
            }

            // Milestones must be placed before leak obstacles are cleared; AddMilestone reads
            // leakObstacles to decide whether to remove a leak in its way.
            PlaceMilestone(lastLoadedLevelModule);

            //cant clear the leak obstacles and points until after milestones are done or the leak can be overwritten by a milestone causing a lock on a rail
            for (int i = 0; i < lanes.Length; i++)
            {
                if (leakPoints[lanes[i]] <= 0)
                {
                    leakObstacles[lanes[i]] = null;
                }
            }

            if (!populate || itemPrefabs.Count == 0)
            {
                continue;
            }

            // Index of this queued module in load order; e.g. 10 modules loaded with 3 queued
            // gives 7 for q = 0.
            if (ShouldSkipModule(Singlet<LevelBuilder>.Instance.modulesLoaded - (moduleQueue.Count - q)))
            {
                continue;
            }
                
            for (int i = 0; i < lanes.Length; i++)
            {
                // Offset modules take at most 2 obstacles regardless of maxPerModule.
                if (obstaclesOnModule >= maxPerModule || (lastLoadedLevelModule.appliedOffset != Vector3.zero && obstaclesOnModule >= 2))
                    break;

                pointSet = lastLoadedLevelModule.Points(lanes[i]);
                if (pointSet == null)
                {
                    continue;
                }

                points = pointSet.GetPoints();
                pointCount = pointSet.Count;

                if (IsNextModuleObstacle(q))
                {
                    // When the next module is an obstacle module the last point is kept free for
                    // its overlap.
                    pointCount--; //leave room for overlap from the next module
                }

                // pointCount - 1 is the last index a placement may start at.
                while (obstaclesOnLane[lanes[i]] < maxPerLane && pointIndexes[lanes[i]] < pointCount - 1)
                {
                    pointIndexes[lanes[i]] = UnityEngine.Random.Range(pointIndexes[lanes[i]], (pointCount));

                    if (pointIndexes[lanes[i]] >= pointCount)
                    {
                        break;
                    }

                    pt = pointSet.GetPoint(pointIndexes[lanes[i]]);

                    // Walks forward past taken points; if the walk reaches the last point and it
                    // is still taken, the loop below is retried.
                    while (pt.pointActive == false && pt.nextTransform != null)
                    {
                        pt = pt.nextPoint;
                        pointIndexes[lanes[i]]++;
                    }

                    if (!pt.pointActive)
                    {
                        continue;
                    }

                    WorldItem wi = GetObstacleFromBank(pt);

                    if (wi != null)
                    {
                        // AddObstacle returns the index past the obstacle and its buffers on
                        // success, or the same index when it couldn't place it, and the loop rolls
                        // again from there.
                        pointIndexes[lanes[i]] = AddObstacle(lastLoadedLevelModule, lanes[i], pointIndexes[lanes[i]], wi);
                    }
                }

                points = null;
            }
        }

        // Every queued module has been handled, so the queue is emptied in one go.
        moduleQueue.Clear();
    }

    public override bool AddMilestone(LevelModule module, Lane lane, int pointIndex, WorldItem theItem, bool forcePlacement = false, bool createInstance = true)
    {
        //a map with a performance interacive may not place one behind the other with no room for the interactive to position the player over the milestone
        pointSet = module.Points(lane);
        pointCount = pointSet.Count;

        // Buffer points before the milestone are compared with the leak range.
        int checkIndex = pointIndex - startPointBuffer;

        if (checkIndex >= 0 && leakObstacles[lane] != null && checkIndex < pointIndexes[lane]) //the point index is within the leak range
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Leaked Obstacle " + leakObstacles[lane].name + " Removed to make room for milestone " + theItem.name);
            }

            //room is being made in the module
            Remove(leakObstacles[lane]); //remove the obstacle - its too expensive to try and move it...
            leakPoints[lane] = 0;
            leakObstacles[lane] = null;
            pointIndexes[lane] = 0;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Adding milestone at: " + module.name + " " + lane + " point: " + pointIndex + " item: " + theItem.name);
        }

        // A return of 0 counts as failure even if placed at index 0 with no length.
        if (AddObstacle(module, lane, pointIndex, theItem, forcePlacement, createInstance) > 0) //need a way to determine if the placement failed...
        {
            return true;
        }

        return false;
    }

    private int AddObstacle(LevelModule parentModule, Lane lane, int pointIndex, WorldItem obstacleObj, bool forcePlacement = false, bool createInstance = true)
    {
        Obstacle obstacle = obstacleObj as Obstacle;
        if (obstacle == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No Obstacle Component found on " + obstacleObj.name);
            }
            return pointIndex;
        }

        //hard block if we get 2 or 3 big obstacles, or more than 2 in one module
        if (!forcePlacement && obstacle.dimensions.y >= 2) //dont care about size unless its going to block a lane
        {
            // Tall obstacles are refused once heights reach 3 or maxLanesBlocked lanes are
            // blocked, so some lane stays open.
            if (blockedLaneValue >= 3f || lanesBlocked >= maxLanesBlocked)
            {              
                return pointIndex; //no room for 'big' obstacles - we dont want all rails blocked
            }
        }

        // Dimensions are in points; partial sizes round up, e.g. 2.2 takes 3 points.
        int numObstaclePoints = Mathf.CeilToInt(obstacle.dimensions.z);
        int numObstaclePointsSide = Mathf.CeilToInt(obstacle.dimensions.x);

        Transform module = parentModule.transform;

        //adjust num points to accomodate for obstacles that are leaking over the module edge
        if (!forcePlacement && (pointIndex + numObstaclePoints + endPointBuffer) > pointCount) 
        {
            if (IsNextModuleSame(module)) //make sure theres actually another module to leak over to
            {
                // Overflow past the module end; e.g. index 8, length 3, end buffer 1, 10 points
                // gives 2 leaked points.
                leakPoints[lane] = (pointIndex + numObstaclePoints + endPointBuffer) - pointCount;
            }
            else
            {
                leakPoints[lane] = 0;
                return pointIndex; //no point in leaking if the next module isnt the same
            }

            // Only the points inside this module are claimed now; the leaked ones are claimed when
            // the next module is filled.
            numObstaclePoints -= leakPoints[lane];
        }
        else
        {
            leakPoints[lane] = 0;
        }       

        bool canPlaceObstacle = true;

        Point point = pointSet.GetPoint(pointIndex);

        // The claimed run covers the buffers too, so the returned next index skips them.
        numObstaclePoints += startPointBuffer + endPointBuffer; //need to account for the extra points taken up by the buffers.

        // Steps back for the start buffer but stops at the module's first point.
        for (int i = 0; i < startPointBuffer; i++)
        {
            if (point.previousPoint == null)
            {
                break;
            }
            point = point.previousPoint;
        }

        Point[] pointsToDeactivate = GetPointsToDeactivate(point, numObstaclePointsSide, numObstaclePoints);

        //we didnt have room - try flipping the x and seeing if there is room that way (free flipping not feasible for 'all around' obstacles)
        if (pointsToDeactivate == null || pointsToDeactivate.Length == 0)
        {           
            if (obstacle.allowFlipX)
            {
                pointsToDeactivate = GetPointsToDeactivate(point, numObstaclePointsSide, numObstaclePoints, true);
                if (pointsToDeactivate == null || pointsToDeactivate.Length == 0)
                {
                    canPlaceObstacle = false;
                }
                else
                {
                    canPlaceObstacle = true;
                }
            }
            else
            {
                canPlaceObstacle = false;
            }
        }
        else
        {
            canPlaceObstacle = true;
        }

        // Forced placement goes ahead even when no free points were found, and claims none.
        if (canPlaceObstacle || forcePlacement)
        {
            lastLoadedObstacle = Add(parentModule, obstacle, lane, pointIndex, createInstance) as Obstacle;

            if (pointsToDeactivate != null)
            {
                for (int i = 0; i < pointsToDeactivate.Length; i++)
                {
                    if (pointsToDeactivate[i] != null)
                    {
                        pointsToDeactivate[i].pointActive = false;
                        pointsToDeactivate[i].currentWorldItem = lastLoadedObstacle;
                        lastLoadedObstacle.AddOccupiedPoint(pointsToDeactivate[i]);                        
                    }
                }
            }

            if (leakPoints[lane] > 0)
            {
                //we seem to be leaking points so need to track it.
                leakObstacles[lane] = lastLoadedObstacle;
            }

            if (obstacle.dimensions.y >= 2)
            {
                // blockedLanes holds every lane from Awake, so this check only adds the height for
                // lanes outside GetLanes(Lane.Left).
                if (!blockedLanes.ContainsKey(obstacle.lane))
                {
                    blockedLaneValue += obstacle.dimensions.y;
                }

                BlockLane(lane, numObstaclePointsSide);
            }

            obstaclesOnLane[lane]++;
            obstaclesOnModule++;
        }
        else
        {
            //we didnt place the obstacle - no leaking should happen
            leakPoints[lane] = 0;
            leakObstacles[lane] = null;
        }

        pointsToDeactivate = null;

        if (canPlaceObstacle)
        {
            return pointIndex + numObstaclePoints;
        }

        return pointIndex;
    }

    private Point[] GetPointsToDeactivate(Point startPoint, int obstacleSizeX, int obstacleSizeZ, bool reverseX = false)
    {
        Point origPoint = startPoint;

        Point pt;
        // Filled column by column: index i * sizeZ + j is point j along lane i sideways.
        Point[] pointsToReturn = new Point[obstacleSizeZ * obstacleSizeX];

        for (int i = 0; i < obstacleSizeX; i++)
        {
            if (origPoint == null)
            {
                return null;
            }

            pt = origPoint;
          
            for (int j = 0; j < obstacleSizeZ; j++)
            {
                // Any taken or missing point rejects the whole footprint, so partial claims never
                // happen.
                if (pt == null || pt.pointActive == false)
                {
                    return null;
                }

                pointsToReturn[(i * obstacleSizeZ) + j] = pt;
                pt = pt.nextPoint;
            }

            if (reverseX)
            {
                // Flipping grows the footprint to the left instead of the right.
                origPoint = origPoint.leftPoint;
            }
            else
            {
                origPoint = origPoint.rightPoint;
            }
        }

        return pointsToReturn;
    }

    public WorldItem Add(LevelModule parentModule, WorldItem item, Lane lane, Transform point, bool createInstance = true)
    {      
        return Add(parentModule, item, lane, pointSet.GetIndexOf(point), createInstance);
    }

    public WorldItem Add(LevelModule parentModule, WorldItem item, Lane theLane, int thePointIndex, bool createInstance = true)
    {
        PointSet pset = parentModule.Points(theLane);
        Transform xform = pset.GetPointTransform(thePointIndex);
        Point pt = pset.GetPoint(thePointIndex);

        WorldItem wi = Add(parentModule.transform, item, xform.position, parentModule.transform.rotation, createInstance);
        // The anchor point is taken even when no footprint was claimed.
        pt.pointActive = false;
        pt.currentWorldItem = wi;

        wi.Init(theLane, thePointIndex);

        return wi;
    }
   
    //obtain and activate an obstacle from the pool based on the point passed in
    private WorldItem GetObstacleFromBank(Point pt)
    {
        int count = itemPrefabs.Count;

        if (count == 0)
        {
            return null;
        }

        int iter = 0;
        int randIdx = 0;
        bool itemFound = false;
        WorldItem returnObstacle = null;

        // None forbids obstacles on this point.
        if (pt.itemMask == ItemMask.None)
        {
            return null;
        }

        if (pt.itemMask == ItemMask.Include)
        {
            if (pt.itemList.Length == 0)
                return null;

            if (count > 1)
            {
                //pick an obstacle from the include list that is allowed per level set (if one exists).   
                int numberOfTries = Mathf.Min(count, 10);
                LevelSet levelSet = GetLevelSet(lastLoadedLevelModule);
                for (int i = 0; i < numberOfTries; i++)
                {
                    randIdx = UnityEngine.Random.Range(0, count);
                    if (IsItemAllowedOnLevelSet(itemPrefabs[randIdx], levelSet))
                    {
                        break;
                    }
                }
            }

            string nameToCheck = itemPrefabs[randIdx].name;

            // Walks the prefab list cyclically from the rolled index until a name in the include
            // list is found, visiting each prefab at most once.
            while (!itemFound && iter < count) 
            {
                //pick random obstacle
                for (int x = 0; x < pt.itemList.Length; x++) //use point::itemList to include obstacles
                {
                    if (pt.itemList[x] == nameToCheck)
                    {
                        returnObstacle = itemPrefabs[randIdx];
                        itemFound = true;
                        break;
                    }
                }

                if (!itemFound)
                {
                    randIdx++;
                    if (randIdx >= count)
                        randIdx = 0;

                    nameToCheck = itemPrefabs[randIdx].name;
                }

                iter++;
            }
        }
        else if (pt.itemMask == ItemMask.Exclude)
        {          
            randIdx = UnityEngine.Random.Range(0, count);

            // Walks cyclically from a random start to the first prefab not named in the exclude
            // list; when all are excluded it returns null.
            while (!itemFound && iter < count)
            {
                //pick random obstacle
                returnObstacle = itemPrefabs[randIdx];

                string nameToCheck = returnObstacle.name;

                itemFound = true;

                for (int x = 0; x < pt.itemList.Length; x++) //use point::itemList to exclude obstacles
                {
                    if (nameToCheck == pt.itemList[x])
                    {
                        itemFound = false;
                    }
                }

                if (!itemFound)
                {
                    randIdx++;
                    if (randIdx >= count)
                        randIdx = 0;
                }
                else
                {
                    break;
                }

                iter++;
            }
        }
        else
        {
            // Any other mask lets any prefab be chosen.
            returnObstacle = itemPrefabs[UnityEngine.Random.Range(0, count)];
            itemFound = true;
        }

        if (!itemFound)
        {
            //couldnt find one :(
            return null;
        }

        return returnObstacle;
    }      
  
    private void MarkObstaclesForRemoval(int startIndex, int count)
    {
        int maxIndex = startIndex + count - 1;

        //need to call remove on the main thread in case it is running the animation handler coroutine of a destroyed object
        for (int i = 0; i <= maxIndex; i++)
        {
            loadedItems[i].GetComponent<Obstacle>().Deactivate();
        }
    }

    public override void AdvanceItem(WorldItem worldItem)
    {
        base.AdvanceItem(worldItem);

        // Only obstacles add to blocked lane tracking.
        if (!(worldItem is Obstacle)) //can avoid all of this for decorations (which inherit from Obstacle - but are not in the leakagetracker)
            return;

        Obstacle obstacle = (Obstacle)worldItem;

        if (obstacle.dimensions.y >= 2)
        {
            if (!blockedLanes.ContainsKey(obstacle.lane))
            {
                blockedLaneValue += obstacle.dimensions.y;
            }

            BlockLane(obstacle.lane, Mathf.CeilToInt(obstacle.dimensions.x));
        }     
    }

    public void RemoveBroken()
    {
        for (int i = (loadedItems.Count - 1); i >= 0; i--)
        {
            // Looks in children as well as the item itself.
            Obstacle obs = (loadedItems[i]).GetComponentInChildren<Obstacle>();

            if (obs.breakableObstacle != null && obs.breakableObstacle.broken)
            {
                Remove(i);
            }
        }
    }

    public override void Remove(int index)
    {
        // Out-of-range indexes are ignored instead of throwing.
        if (index >= loadedItems.Count)
        {
            return;
        }

        Obstacle obstacle = loadedItems[index].GetComponent<Obstacle>();
        obstacle.parentModule = null; //break the connection with the parent module - as theyre popping

        //set group lane points to active - ready to be used by more obstacles
        Point[] points = obstacle.GetOccupiedPoints();
        // Freed points can be claimed by later obstacles in the same module.
        for (int i = 0; i < points.Length; i++)
        {
            points[i].pointActive = true;
            points[i].currentWorldItem = null;
        }
        obstacle.ClearOccupiedPoints();

        obstacle.DisableSounds();

        //note:  we remove on fixed update so the animators and coroutines for destroying objects dont overlap causing issues
        base.Remove(index);

        if (OnObstacleRemove != null)
        {
            OnObstacleRemove(obstacle);
        }
    }

    /// <summary>
    /// Removes all obstacles in a sphere at the designated world position.
    /// </summary>

    public void Remove(Vector3 worldPos, float radius)
    {
        Collider[] hitColliders = Physics.OverlapSphere(worldPos, radius, obstacleLayer);
        for (int i = 0; i < hitColliders.Length; i++)
        {
           // The root transform is passed on, so a collider on any child removes its whole
           // obstacle.
           Remove(hitColliders[i].transform.root);
        }
    }

    public override void RemoveRange(int startIndex, int count)
    {
        // Removes from the end backwards so earlier indexes stay valid while items leave
        // loadedItems.
        for (int i = (startIndex + count - 1); i >= startIndex; i--)
        {
            Remove(i);
        }
    }

    public override void RemoveAll()
    {
        for (int i = (loadedItems.Count - 1); i >= 0; i--)
        {
            Remove(i);
        }
    }

    public override void ResetItems()
    {
        started = false; //we need to skip the first module added on the call to NewModuleLoaded

        RemoveAll();

        for (int i = 0; i < lanes.Length; i++)
        {
            leakPoints[lanes[i]] = 0;
            leakObstacles[lanes[i]] = null;
            pointIndexes[lanes[i]] = 0;
            obstaclesOnLane[lanes[i]] = 0;
            blockedLanes[lanes[i]] = false;
        }
        
        blockedLaneValue = 0;

        obstaclesOnModule = 0;
        lastLoadedLevelModule = null;
    }  

    //blocks lanes based on the x extents of an obstacle    
    public void BlockLane(Lane lane, int numberOfLanes)
    {
        //need to account for potentially wanting to block 2 lanes starting on the left as this will overflow into lane 0
        int l = (int)lane;
        // Blocks numberOfLanes lanes starting at lane and counting up; any beyond maxLaneValue are
        // ignored.
        for (int j = l; j < l + numberOfLanes; j++)
        {
            if (j > maxLaneValue)
                return;
            blockedLanes[(Lane)j] = true;
        }
    }

    public int lanesBlocked
    {
        get
        {
            int iter = 0;

            foreach (var item in blockedLanes)
            {
                if (item.Value)
                {
                    iter++;
                }
            }

            return iter;
        }
    }

    void OnRespawn()
    {
        // LookBack clears the current and previous modules on respawn; LookAhead only clears
        // broken obstacles.
        if (Singlet<GameState>.Instance.gameplayType == GameplayType.LookBack)
        {
            RemoveConsecutiveByParent(Singlet<LevelBuilder>.Instance.GetActiveModule(playerMotor.currentModuleIndex - 1).transform);
            RemoveConsecutiveByParent(Singlet<LevelBuilder>.Instance.GetActiveModule(playerMotor.currentModuleIndex).transform);
        }
        else if (Singlet<GameState>.Instance.gameplayType == GameplayType.LookAhead)
        {
            RemoveBroken(); //only remove broken obstacles on revive for some gameplay types
        }        
    }

    void OnLevelEnd()
    {
        // Removal waits 4 seconds; OnDisable cancels it if the manager is disabled first.
        Invoke("RemoveAll", 4f);
    }

    public bool IsNextModuleSame(int moduleQueueIndex = 0)
    {
        // Compares the queued module with the next queued one by prefab id; the last queued one
        // asks LevelBuilder instead.
        if (moduleQueue.Count > moduleQueueIndex + 1)
        {
            if (moduleQueue[moduleQueueIndex].GetPrefabID() == moduleQueue[moduleQueueIndex + 1].GetPrefabID())
            {
                return true;
            }
        }
        else if (Singlet<LevelBuilder>.Instance.IsNextModuleSame())
        {
            return true;
        }

        return false;
    }

    public bool IsNextModuleSame(Transform currentModule)
    {
        for (int i = 0; i < moduleQueue.Count; i++)
        {
            if (moduleQueue[i].transform == currentModule)
            {
                return IsNextModuleSame(i);
            }
        }

        // A module not in the queue is treated as having no matching next module, so no leak is
        // allowed.
        return false;
    }

    public bool IsNextModuleSame(LevelModule currentModule)
    {
        for (int i = 0; i < moduleQueue.Count; i++)
        {
            if (moduleQueue[i] == currentModule)
            {
                return IsNextModuleSame(i);
            }
        }

        return false;
    }

    public bool IsNextModuleObstacle(int moduleQueueIndex = 0)
    {
        // The last queued module defers to LevelBuilder for the next module.
        if (moduleQueue.Count > moduleQueueIndex + 1)
        {
            return moduleQueue[moduleQueueIndex + 1].obstacle;
        }
        else 
        {
            return Singlet<LevelBuilder>.Instance.IsNextModuleObstacle();
        }
    }
}
