/*
 * Places star pickups along the lanes of newly loaded level modules, tracks and scores the
 * player's pickup streak, and releases bursts of stars on demand. PopulateNewModule drains the
 * module queue by scattering items along every lane or by walking one lane's linked points. During
 * a walk it switches lanes when a run gets long or a point is blocked, and puts items on
 * obstacles' own item points. The streak fields are static and shared with every PickupItem, which
 * calls AddToStreak, and Update pays the streak out once pickups stop.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PickupItemManager : WorldItemManager
{
  public static int streakMinimum = 10;
  public static float streakTimer = 0.5f;
  public static float maxAudioPitch = 2f;
  public static float audioPitchIncrement = 0.025f;
  /// <summary>
  /// Each pickup raises the pitch by the increment while it is below the maximum and lowers it once
  /// it is reached, so it hovers near 2; a streak ending or ResetStarStreak sets it back to 1.
  /// </summary>
  public static float audioPitch = 1f;
  public static int streak;
  public static float lastPickupTime;
  public Lane currentLane;
  public int maxPerModule = 20;
  public int maxItemsInARow = 10;
  public int gapSize = 1;
  public bool scatterItems;
  public int scatterDensity = 10;
  public bool allowItemsOnObstacles = true;
  public Lane nextLane = Lane.Right;
  /// <summary>
  /// Starting lanes are kept from Awake so ResetItems can restore them.
  /// </summary>
  private Lane origCurrentLane;
  private Lane origNextLane;
  /// <summary>
  /// Counts the items in the current lane run; reaching maxItemsInARow triggers a lane switch.
  /// </summary>
  private int itemsInRow;
  private PointSet pointSet;
  private int pointIndex;
  private int endAt;
  private Transform tr;
  private Point pt;
  private WorldItem lastWorldItem;
  private Obstacle lastObstacle;
  private LevelModule lastLoadedLevelModule;
  private Transform lastLoadedModule;
  private int laneSwitchTries;
  private int laneCount;
  /// <summary>
  /// Counts the items added for the module being populated, via the Add override, and is checked
  /// against maxPerModule.
  /// </summary>
  private int itemsPerModule;
  private GameState gameState;
  private GameMessageManager messageManager;
  private ObstacleManager obstacleManager;
  private List<GameMessage> gameMessages = new List<GameMessage>();
  private GameMessage displayPoints;
  public Action OnPopulate;
  
  public override void Awake()
  {
    base.Awake();
    
    gameState = Singlet<GameState>.Instance;
    
    messageManager = Singlet<GameMessageManager>.Instance;
    
    obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
    
    if (itemPrefabs.Count > 0)
    {
      // Pool size per prefab is modules on screen times at most 20 items, split across prefabs
      // with integer division; for example, 5 modules, maxPerModule 20 and 2 prefabs give 5*20/2 =
      // 50 each.
      int count = ((Singlet<LevelBuilder>.Instance.modulesOnScreen * (Mathf.Min(maxPerModule, 19) + 1)) / itemPrefabs.Count);
      
      for (int i = 0; i < itemPrefabs.Count; i++)
      {
        CreateObjectPool(itemPrefabs[i], count, false, true);
      }
    }
    
    for (int i = 0; i < milestones.Length; i++)
    {
      if (!milestones[i].isInstance)
        CreateObjectPool(milestones[i].worldItem, 1, true, true);
    }
    
    // Runs after the pools are sized, so pools use the full maxPerModule while placement uses the
    // reduced value.
    SetMaxPerModule();
    
    if (allowItemsOnObstacles)
      obstacleManager.OnObstacleRemove += RemoveFromObstacle;

    origCurrentLane = currentLane;
    
    origNextLane = nextLane;
    
    for (int i = 0; i < gameMessages.Count; i++)
    {
      if (!messageManager.IsMessageInUse(gameMessages[i]))
      {
        displayPoints = gameMessages[i];
        
        break;
      }
    }
    
    if (displayPoints == null)
    {
      displayPoints = CreateMessage();
      
      gameMessages.Add(displayPoints);
    }
    
    if (Debug.isDebugBuild)
			Debug.Log("AWAKE IS PickupItemManager");
    
    NotificationCenter.DefaultCenter.AddObserver(this, "ResetStarStreak");
  }
  
  void Start()
  {
    delayLoading = 0.133f;
  }
  
  void Update()
  {
    // Once streakTimer seconds pass with no pickup, a streak of at least streakMinimum is shown as
    // "+N", added to the score, and stored as the highest streak if larger. For example, 12
    // pickups with the last 0.5 s ago shows "+12". The streak and pitch then reset, which also
    // repeats every frame while no pickups occur.
    if (lastPickupTime + PickupItemManager.streakTimer <= gameState.GetGameElapsedTime())
    {
      if (streak >= PickupItemManager.streakMinimum)
      {
        displayPoints.text = "+" + streak;
        
        messageManager.DisplayMessage(displayPoints);
        
        gameState.AddScore(streak);
        
        if (gameState.playStats.highestStreak < (ushort)streak)
          gameState.playStats.highestStreak = (ushort)streak;
      }
      
      streak = 0;
      
      PickupItemManager.audioPitch = 1f;
    }
  }
  
  public GameMessage CreateMessage()
  {
    GameMessage message = Singlet<GameMessageManager>.Instance.GetAvailableMessage();
    
    message.creationAt = GameMessageAnchor.Screen;
    message.anchorPoint = GameMessageAnchor.Screen;
    message.screenPosition = ScreenPosition.Middle;
    message.creationAtPoint = Vector3.zero;
    message.duration = 1f;
    message.textColor = new Color(0.38f, 0.95f, 1f);
    
    message.textCharacterSize = 0.04f;
    message.moveOffset = new Vector3(-0.5f, 1f, 0f);
    
    return message;
  }
  
  public override WorldItem[] Add(Transform parentModule, WorldItem item, Vector3 position, Quaternion rotation, int count, bool createInstance = true)
  {
    // Adds the number of items created to the per-module count that PopulateNewModule checks
    // against maxPerModule.
    WorldItem[] items = base.Add(parentModule, item, position, rotation, count, createInstance);
    
    itemsPerModule += items.Length;
    
    return items;
  }
  
  public override void PopulateNewModule()
  {
    // Each queued module is filled in turn, starting from the lane state the previous one left.
    for (int q = 0; q < moduleQueue.Count; q++)
    {
      itemsPerModule = 0;
      
      lastLoadedLevelModule = moduleQueue[q];
      
      lastLoadedModule = lastLoadedLevelModule.transform;
      
      AdvanceItems();
      
      PlaceMilestone(lastLoadedLevelModule);
      
      int count = itemPrefabs.Count;
      
      int random = 0;
      
      if (populate && maxPerModule > 0 && count > 0)
      {
        if (scatterItems)
        {
          Lane[] lanes = GetLanes();
          
          // A density of 10 gives an interval of 10, so each step advances the index by 1 to 10
          // points; densities above 100 give 0 and step one point at a time.
          int interval = 100 / scatterDensity;
          
          foreach (Lane lane in lanes)
          {
            pointSet = lastLoadedLevelModule.Points(lane, PathType.Generic);
            
            if (pointSet == null)
              continue;
            
            endAt = pointSet.Count - 1;
            
            int i = UnityEngine.Random.Range(0, interval);
            i = 0;
            for (; i < endAt; i++)
            {
              Transform pointTransform = pointSet.GetPointTransform(i);
              
              Point point = pointSet.GetPoint(i);
              
              if (point.pointActive)
              {
                if (count > 1)
                  random = UnityEngine.Random.Range(0, count);
                
                // A point keeps the first item recorded on it, so an obstacle or milestone already
                // there is not overwritten.
                WorldItem item = Add(lastLoadedModule, random, pointTransform.position + itemOffset, pointTransform.rotation);
                
                if (point.currentWorldItem == null)
                  point.currentWorldItem = item;
              }
              
              i += UnityEngine.Random.Range(0, interval);
            }
          }
        }
        else
        {
          // When a full run reaches a module with an obstacle, the walk switches lanes from the
          // first point instead of continuing in the current lane.
          if (itemsInRow >= maxItemsInARow && lastLoadedLevelModule.obstacle)
          {
            pointIndex = 0;
            
            if (!SwitchLanes())
              continue;
          }
          else
          {
            pointSet = lastLoadedLevelModule.Points(currentLane, PathType.Generic);
            
            if (pointSet == null)
              continue;
            
            endAt = pointSet.Count;
            
            if (endAt <= 0)
              continue;
            
            tr = pointSet.GetPointTransform(0);
            
            pt = pointSet.GetPoint(0);
          }
          
          lastWorldItem = null;
          
          // Lane switches per attempt are limited to the number of Lane values, and
          // laneSwitchTries resets whenever an active point is passed.
          laneCount = System.Enum.GetNames(typeof(Lane)).Length;
          
          // The walk follows each point's nextPoint link while pointIndex tracks the position,
          // which SwitchLanes uses to pick the matching point in the new lane.
          for (pointIndex = 0; pointIndex <= endAt;)
          {
            if (pt == null)
              break;
            
            if (itemsPerModule >= maxPerModule)
              break;
            
            if (pt.pointActive)
            {
              bool place = true;
              
              // Skips placing when the next point is blocked and, in the right lane, the left
              // neighbour is also blocked, or in the left lane the right neighbour is; the walk
              // still moves on.
              if (pt.nextPoint != null)
              {
                if (!pt.nextPoint.pointActive)
                {
                  if ((currentLane == Lane.Right && pt.leftPoint != null && !pt.leftPoint.pointActive) || (currentLane == Lane.Left && pt.rightPoint != null && !pt.rightPoint.pointActive))
                    place = false;
                }
              }
              
              if (place)
              {
                if (count > 1)
                  random = UnityEngine.Random.Range(0, count);
                
                WorldItem item = Add(lastLoadedModule, random, tr.position + itemOffset, tr.rotation);

                if (pt.currentWorldItem == null)
                  pt.currentWorldItem = item;

                itemsInRow++;
              }
              
              if (pt.nextPoint != null)
              {
                tr = pt.nextTransform;
                
                pt = pt.nextPoint;
                
                pointIndex++;
              }
              else
                break;
              
              laneSwitchTries = 0;
            }
            else if (pt.currentWorldItem != null && pt.currentWorldItem != lastWorldItem)
            {
              lastWorldItem = pt.currentWorldItem;
              
              lastObstacle = lastWorldItem as Obstacle;
              
              // Items go onto an obstacle only if it has item points, its sub-pieces are not
              // active, and no lane switch has happened since the last active point.
              if (lastObstacle != null && (!lastObstacle.subPiecesActive && lastObstacle.itemPoints.Count > 0 && laneSwitchTries == 0))
              {
                if (lastObstacle.laneSpecificItemPoints)
                {
                  // Lane-specific groups are matched by local x against laneWidth times (lane
                  // value + 1); for example, with a width of 2.4 and a lane value of 0, the group
                  // at x = 2.4 is used.
                  float lanePos = playerMotor.laneWidth * ((int)currentLane + 1);
                  
                  for (int i = 0; i < lastObstacle.itemPoints.Count; i++)
                  {
                    int j = 0;
                    
                    if (Mathf.Approximately(lastObstacle.itemPoints[i].localPosition.x, lanePos))
                    {
                      foreach (Transform child in lastObstacle.itemPoints[i])
                      {
                        j++;
                        
                        if (j > maxPerModule)
                          break;
                        
                        if (count > 1)
                          random = UnityEngine.Random.Range(0, count);
                        
                        Add(lastObstacle.transform, random, child.position + itemOffset, child.rotation);
                      }
                      
                      break;
                    }
                  }
                }
                else
                {
                  int j = 0;
                  
                  for (int i = 0; i < lastObstacle.itemPoints.Count; i++)
                  {
                    j++;
                    
                    if (j > maxPerModule)
                      break;
                    
                    if (count > 1)
                      random = UnityEngine.Random.Range(0, count);
                    
                    Add(lastObstacle.transform, random, lastObstacle.itemPoints[i].position + itemOffset, lastObstacle.itemPoints[i].rotation);
                  }
                }
                
                // Both counters skip the obstacle's depth plus two, so a depth of 3 adds 5. Since
                // the same point is seen again next pass, the walk then switches lanes and resumes
                // from that index.
                itemsInRow += (int)lastObstacle.dimensions.z + 2;
                
                pointIndex += (int)lastObstacle.dimensions.z + 2;
                
                lastObstacle.hasItems = true;
              }
              else
                pointIndex++;
            }
            else
            {
              // A blocked point with no new obstacle moves the walk to another lane, and when no
              // switch is possible this module is finished.
              if (!SwitchLanes())
                break;
                else
                pointIndex++;
            }

            // In a module without an obstacle, a full run switches lanes at once, while obstacle
            // modules handle it at the start of the next populate pass.
            if (itemsInRow >= maxItemsInARow && !lastLoadedLevelModule.obstacle && !SwitchLanes())
              break;
          }
        }
      }
    }
    
    moduleQueue.Clear();
    
    if (OnPopulate != null)
      OnPopulate();
  }
  
  public override bool AddMilestone(LevelModule module, Lane theLane, int thePointIndex, WorldItem item, bool forcePlacement = false, bool createInstance = true)
  {
    PointSet pointSet = module.Points(theLane, PathType.Generic);
    
    Transform t = pointSet.GetPointTransform(thePointIndex);
    
    Point pt = pointSet.GetPoint(thePointIndex);
    
    // With forcePlacement, an obstacle recorded at a blocked point is removed through the obstacle
    // manager so the milestone can take its place.
    if (!pt.pointActive && forcePlacement && pt.currentWorldItem != null)
    {
      Obstacle obstacle = pt.currentWorldItem as Obstacle;
      
      if (obstacle != null)
        obstacleManager.Remove(pt.currentWorldItem);
    }
    
    WorldItem newItem = Add(module.transform, item, t.position + itemOffset, t.rotation, createInstance);
    
    newItem.Init(theLane, thePointIndex);
    
    if (pt.currentWorldItem == null)
      pt.currentWorldItem = newItem;
    
    return true;
  }
  
  private bool SwitchLanes()
  {
    // Each switch moves to nextLane and picks the following one: leaving Center makes Center next,
    // otherwise next is the negated value of the lane just left. It fails when tries run out, the
    // lane has no points, or the resume index passes the end.
    if (laneSwitchTries < laneCount)
    {
      itemsInRow = 0;
      
      Lane leftLane = currentLane;
      
      currentLane = nextLane;
      
      if (leftLane == Lane.Center)
        nextLane = leftLane;
      else
        nextLane = (Lane)(-(int)leftLane);
      
      pointSet = lastLoadedLevelModule.Points(currentLane, PathType.Generic);
      
      if (pointSet == null)
        return false;
      
      endAt = pointSet.Count;
      
      // The new lane resumes gapSize points on, plus the last obstacle's depth rounded up on
      // repeat switches; for example, index 4, gap 1 and depth 2.5 give 4 + 1 + 3 = 8.
      pointIndex += gapSize;
      
      if (laneSwitchTries > 0 && lastObstacle != null)
        pointIndex += Mathf.CeilToInt(lastObstacle.dimensions.z);
      
      if (pointIndex >= endAt)
        return false;
      
      tr = pointSet.GetPointTransform(pointIndex);
      
      pt = pointSet.GetPoint(pointIndex);
      
      laneSwitchTries++;
      
      return true;
    }
    else
      return false;
  }
  
  override protected void FirstModuleUnloaded()
  {
    // When the oldest module unloads, the consecutive items parented to the last inactive module
    // are removed.
    RemoveConsecutiveByParent(Singlet<LevelBuilder>.Instance.GetLastInactiveModule().transform);
  }
  
  public static void AddToStreak()
  {
    streak++;
    
    lastPickupTime = Singlet<GameState>.Instance.GetGameElapsedTime();
    
    // Starting from 1, forty pickups at 0.025 reach 2, and after that each pickup steps the pitch
    // down then up again.
    if (PickupItemManager.audioPitch < PickupItemManager.maxAudioPitch)
      PickupItemManager.audioPitch += PickupItemManager.audioPitchIncrement;
    else
      PickupItemManager.audioPitch -= PickupItemManager.audioPitchIncrement;
  }
  
  public WorldItem[] Release(Vector3 origin, int numberOfStars = 0, Vector3 radius = default(Vector3), Transform moveTo = null, Transform parent = null)
  {
    // Returns null for zero or negative counts; otherwise the stars come from prefab 0, and the
    // default parent is the last loaded module.
    if (numberOfStars <= 0)
      return null;
    
    if (parent == null)
      parent = Singlet<LevelBuilder>.Instance.GetLastLoadedModule().transform;
    
    WorldItem[] items = new WorldItem[numberOfStars];
    
    items = Add(parent, 0, origin, Quaternion.identity, numberOfStars);
    
    for (int i = 0; i < numberOfStars; i++)
    {
      // Each star is offset randomly within plus or minus radius on each axis in local space, and
      // the default zero radius leaves them all at origin.
      Vector3 p = new Vector3(UnityEngine.Random.Range(-radius.x, radius.x), UnityEngine.Random.Range(-radius.y, radius.y), UnityEngine.Random.Range(-radius.z, radius.z));
      
      items[i].transform.localPosition += p;
      
      if (moveTo != null)
      {
        MoveToCharacter mover = items[i].GetComponentInChildren<MoveToCharacter>();
        
        if (mover != null)
        {
          mover.character = moveTo.transform;
          
          mover.enabled = true;
          
          // The star stays on layer 0 while it flies to the character.
          items[i].gameObject.layer = 0;
        }
      }
    }
    
    return items;
  }
  
  public void SetMaxPerModule()
  {
    int i = gameState.activeLevelID;
    
    // On replays of a level with no unfinished star objective, maxPerModule is divided by
    // completions plus one, never going below 1; for example, 20 with 3 completions gives 5.
    if (!gameState.HasLevelObjective(i, "stars") || gameState.IsLevelObjectiveComplete(i, "stars"))
    {
      int count = gameState.GetLevelCompletedCount(i) + 1;
      
      if (Debug.isDebugBuild)
        Debug.Log("levelID: " + i + " completeCount: " + count);
      
      maxPerModule /= count;
      
      if (maxPerModule < 1)
        maxPerModule = 1;
    }
  }
  
  public void RemoveFromObstacle(Obstacle theObstacle)
  {
    // Only obstacles that received items during population have items to remove, and clearing the
    // flag makes a second removal do nothing.
    if (theObstacle.hasItems)
    {
      RemoveConsecutiveByParent(theObstacle.transform);
      
      theObstacle.hasItems = false;
    }
  }
  
  public void ResetStarStreak()
  {
    audioPitch = 1f;
  }
  
  public override void ResetItems()
  {
    base.ResetItems();
    
    // Restores the lane walk state so the next population starts as it did after Awake.
    currentLane = origCurrentLane;
    
    nextLane = origNextLane;
    
    itemsInRow = 0;
    pointIndex = 0;
    endAt = 0;
    tr = null;
    pt = null;
    
    lastObstacle = null;
    lastLoadedLevelModule = null;
    lastLoadedModule = null;
    
    laneSwitchTries = 0;
    laneCount = 0;
    itemsPerModule = 0;
  }
}
