/*
 * Builds a track from prefab modules chained end to end by their hook transforms, and keeps placed
 * modules in an active list and spare ones in an inactive list for reuse. Awake fills a bit array
 * that marks which module indices should be obstacles, either from a texture's alpha or at random.
 * Start snapshots the module sets for ResetLevel and pre-instantiates pools, then a coroutine
 * waits and lays down the first modulesOnScreen modules. Each LoadModule snaps the queued
 * nextModule onto the last active module's hooks, counts it, may switch module set, and then
 * queues the next pick (a milestone or a rule-checked random module). MoveToNextModule advances
 * the track by loading at the end and unloading the front.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelBuilder : Singlet<LevelBuilder>
{
	public bool testMode;

	/// <summary>
	/// Indexed by levelModuleSet and by each module's moduleSetNumber; ResetLevel replaces this
	/// list with clones of the snapshot taken in Start.
	/// </summary>
	public List<LevelModuleSet> moduleSets = new List<LevelModuleSet>();	
	/// <summary>
	/// Queued once modulesLoaded reaches totalModules; Start pools it only when totalModules is
	/// positive.
	/// </summary>
	public LevelModule finalModule;
	/// <summary>
	/// When set, Awake reads one obstacle bit from each pixel's alpha.
	/// </summary>
	public Texture2D levelImage;

	/// <summary>
	/// Placed modules in track order: index 0 is the front that gets unloaded, and the last one
	/// carries the hooks the next module attaches to.
	/// </summary>
	public List<LevelModule> activeModules = new List<LevelModule>();
	/// <summary>
	/// Deactivated instances; LoadModule and InsertModuleAtStart take one with a matching prefab ID
	/// from here before instantiating a new one.
	/// </summary>
	public List<LevelModule> inactiveModules = new List<LevelModule>();
	
	/// <summary>
	/// Sum of each loaded module's main hook local z since Awake or ResetLevel.
	/// </summary>
	public float trackLength;
	
	public float ceilingHeight = 20f;
	/// <summary>
	/// Zero means endless; a positive value caps modulesLoaded and sizes the random bit array.
	/// </summary>
	public int totalModules = 0;
	public float deathPlane = -20f;
	/// <summary>
	/// Overwritten by SetLevelSet with the active set's value.
	/// </summary>
	public int modulesOnScreen = 8;
	/// <summary>
	/// When positive, a module is asked to be an obstacle whenever modulesLoaded + 1 is a multiple
	/// of this; with 4, that happens at modulesLoaded 3, 7, 11 and so on.
	/// </summary>
	public int forceObstacleEveryNth = 0;
	
	[HideInInspector]
	public List<LevelModuleMilestone> _milestones = new List<LevelModuleMilestone>();
	
	/// <summary>
	/// Starts at startModuleIndex and rises by one per LoadModule; it is also the bit array index
	/// and milestone index of the next module.
	/// </summary>
	public int modulesLoaded;
	
	/// <summary>
	/// True while the first instance of a new pool waits a frame before being deactivated;
	/// DoLoadFirstModules waits on it and SetLevelSet skips its events while it holds.
	/// </summary>
	public bool pooling
	{
		get;protected set;
	}
	
	public bool allowObstacleTiling;
	/// <summary>
	/// Higher values mark more indices as obstacles (see SetObstacleRatio); it also scales obstacle
	/// pool sizes in Start and poolSize.
	/// </summary>
	public float obstacleRatio = 1.0f;
	public float offsetModuleFrequency;
	/// <summary>
	/// Index into moduleSets of the set that modules are drawn from.
	/// </summary>
	public int levelModuleSet = 0;	
	private int origLevelModuleSet = 0;
	/// <summary>
	/// Snapshot of moduleSets taken in Start; ResetLevel rebuilds moduleSets from clones of these.
	/// </summary>
	private List<LevelModuleSet> originalModuleSets;
	
	/// <summary>
	/// Counts fronts unloaded while loading was paused; UnPauseLoading loads that many modules
	/// back.
	/// </summary>
	public int modulesToLoad = 0;
	public bool loadingPaused = false;
	/// <summary>
	/// Set once MoveToNextModule reaches the end of a finite track; after that LoadModules skips
	/// every load.
	/// </summary>
	public bool doneLoading = false;
	
	public int startModuleIndex = 0;
	/// <summary>
	/// lastLoadedModule is the newest placed module; nextModule is the prefab chosen in advance for
	/// the next LoadModule call.
	/// </summary>
	private LevelModule lastLoadedModule, nextModule;
	/// <summary>
	/// One bit per module index, with true meaning obstacle; indices past its length wrap around.
	/// </summary>
	private BitArray bitArray;

	public System.Action OnFirstModulesLoaded;
	public System.Action<int> OnLevelSetChanged;
	public System.Action<LevelModule> OnModuleLoaded;
	public System.Action<int> OnModuleUnloaded;
	public System.Action<float> OnCeilingChange;
	
	/// <summary>
	/// Extra modules owed after a set change raised modulesOnScreen; they are loaded on the next
	/// OnModuleLoaded.
	/// </summary>
	private int additionalModulesToLoad;

	
	/// <summary>
	/// Maps each prefab to the number of instances CreateObjectPool has made for it, so a repeat
	/// request only adds the shortfall.
	/// </summary>
	public Dictionary<LevelModule, int> pooledModules = new Dictionary<LevelModule, int>();
	/// <summary>
	/// Per set, adds modulesOnScreen road instances plus ceil(obstacleRatio * modulesOnScreen)
	/// obstacle instances; for example, a set showing 8 with ratio 0.5 adds 8 + 4 = 12.
	/// </summary>
	public int poolSize
	{
		get
		{
			int sum = 4; // 3 milestones, 1 finalModule
			
			for (int i = 0; i < moduleSets.Count; ++i)
			{
				sum += moduleSets[i].modulesOnScreen;
				sum += Mathf.CeilToInt(obstacleRatio * moduleSets[i].modulesOnScreen);
			}

			return sum;
		}
	}
	
	#region mono methods
	void Awake()
	{
		// The bit array is built here, so it exists before Start queues the first module.
		trackLength = 0;
		
		if (levelImage != null)
		{
			BitmapToBitArray();
		}
		else
		{
			// Without an image, the array is sized by totalModules, or by 1028 bits when the track
			// is endless, and is filled from obstacleRatio.
			RandomBitArray(1028);
		}
			
		// Remembered so ResetLevel can return to the starting set.
		origLevelModuleSet = levelModuleSet;
		
		SetLevelSet(levelModuleSet);
		
		// Counting starts at startModuleIndex, so milestones and obstacle bits are looked up from
		// that offset.
		modulesLoaded = startModuleIndex;
	}
	
	// Use this for initialization
	void Start () 
	{
		// copy over the module sets for resetting
		originalModuleSets = new List<LevelModuleSet>();
		for (int i = 0; i < moduleSets.Count; ++i)
		{
			originalModuleSets.Add((LevelModuleSet)moduleSets[i].Clone());
		}
		// pool normal modules
		for (int i = 0; i < moduleSets.Count; ++i)
		{
			for (int j = 0; j < moduleSets[i].roadLevelModules.Count; ++j)
			{
				// Each road prefab gets modulesOnScreen + 1 instances, e.g. 9 for a set showing 8;
				// a prefab shared by several sets is only topped up to the largest request.
				CreateObjectPool(moduleSets[i].roadLevelModules[j], moduleSets[i].modulesOnScreen + 1, true);
			}
			
			for (int j = 0; j < moduleSets[i].obsacleLevelModules.Count; ++j)
			{
				// Obstacle prefabs get ceil(obstacleRatio * modulesOnScreen) + 1 instances, e.g. 5
				// for ratio 0.5 with 8 on screen.
				CreateObjectPool(moduleSets[i].obsacleLevelModules[j], Mathf.CeilToInt(obstacleRatio * moduleSets[i].modulesOnScreen) + 1, true);
			}
		}
		
		// GetMilestone stops at the first larger index, so the list's comparison must leave
		// entries in ascending index order.
		_milestones.Sort();
		
		for (int i = 0; i < _milestones.Count; ++i)
		{
			CreateObjectPool(_milestones[i].module, 1, true);
		}
		
		// An endless track never reaches the final module, so the final module is only pooled when
		// totalModules is positive.
		if (finalModule != null && totalModules > 0)
		{
			CreateObjectPool(finalModule, 1, true);
		}
	
		LoadFirstModules();
	}
	
	public void LoadFirstModules()
	{
		StartCoroutine(DoLoadFirstModules());
	}
	
	IEnumerator DoLoadFirstModules()
	{
		// Waits while pooling is set or GameState has not reported the level loaded, so the first
		// modules can come from already-deactivated pool instances.
		while (pooling || !GameState.Instance.levelLoaded)
		{
			yield return null;
		}
		
		// LoadModule places whatever is already in nextModule, so the first pick must be queued
		// before the loop.
		QueueNextModule();
		// load the first modules on screen
		for (int i = 0; i < modulesOnScreen; ++i)
		{
			LoadModule();
		}
		
		if (OnFirstModulesLoaded != null)
		{
			OnFirstModulesLoaded.Invoke();
		}
	}
	
	void OnDisable()
	{
		// Cancels any delayed UnloadFirstModule scheduled by MoveToNextModule.
		CancelInvoke();
	}
	#endregion
	
	#region level manager
	/// <summary>
	/// Indices at or above the set count are ignored. When not pooling, it raises OnLevelSetChanged
	/// and, once the level is loaded, owes extra loads if the new set shows more modules; going
	/// from 8 to 10 on screen owes 2.
	/// </summary>
	public void SetLevelSet(int index)
	{
		if (index >= moduleSets.Count)
		{
			return;
		}
		levelModuleSet = index;
		// setting modules on screen 
		int _origModulesOnScreen = modulesOnScreen;

		modulesOnScreen = moduleSets[index].modulesOnScreen;
		if (!pooling)
		{
			if(OnLevelSetChanged != null)
			{
				OnLevelSetChanged.Invoke(index);
			}
			
			if (GameState.Instance.levelLoaded)
			{
				int difference = modulesOnScreen - _origModulesOnScreen;
				if (difference > 0)
				{
					additionalModulesToLoad = difference;
					// SetLevelSet runs inside LoadModule before the next module is queued, so the
					// extra loads wait for the OnModuleLoaded that LoadModule raises at its end.
					OnModuleLoaded += LoadAdditionalModulesOnSetLevel;
				}
			}
		}
	}
	
	void LoadAdditionalModulesOnSetLevel(LevelModule module = null)
	{
		// Unsubscribes first, so the extra loads don't re-enter this handler through their own
		// OnModuleLoaded events.
		OnModuleLoaded -= LoadAdditionalModulesOnSetLevel;
		LoadModules(additionalModulesToLoad);
		additionalModulesToLoad = 0;
	}
	
	public void ResetCeilingHeight()
	{
		// Restores the ceiling from the active set and notifies listeners.
		ceilingHeight = currentModuleSet.ceilingHeight;
		if(OnCeilingChange != null)
		{
			OnCeilingChange.Invoke(ceilingHeight);
		}
	}
	#endregion
	
	#region bitarray
	/// <summary>
	/// Fills bits row by row starting at the texture's bottom row (GetPixel y = 0); any nonzero
	/// alpha becomes an obstacle bit, and GetPixel needs the texture to be readable.
	/// </summary>
	private void BitmapToBitArray()
	{
		int _width = levelImage.width;
		int _height = levelImage.height;

		bitArray = new BitArray(_width * _height);

		for (int y = 0; y < _height; ++y)
		{
			for (int x = 0; x < _width; ++x)
			{
				// For example, with width 4, pixel (1, 2) lands at bit 2 * 4 + 1 = 9.
				bitArray[y * _width + x] = System.Convert.ToBoolean(levelImage.GetPixel(x, y).a);
			}
		}
	}

	private void RandomBitArray(int maxBits = 1028)
	{
		if (totalModules > 0)
		{
			bitArray = new BitArray(totalModules);
		}
		else
		{
			bitArray = new BitArray(maxBits);
		}
		SetObstacleRatio(obstacleRatio);
	}
	
	/// <summary>
	/// Rewrites the bits in [startIndex, endIndex) and stores the ratio. A missing or inverted end
	/// falls back to totalModules or the array length, and nothing is written if startIndex is
	/// already past both.
	/// </summary>
	public void SetObstacleRatio(float ratio = 1f, int startIndex = 0, int endIndex = 0)
	{
		if (endIndex <= 0 || endIndex <= startIndex)
		{
			if (totalModules > startIndex)
			{
				endIndex = totalModules;
			}
			else if (bitArray.Length > startIndex)
			{
				endIndex = bitArray.Length;
			}
			else
			{
				return;
			}
		}
		// if the amount of obstacles is less than 1/second, 1 in frequency choices needs to be an obstacle.
		int frequency = 0;
		obstacleRatio = ratio;
		// At a ratio of 1 or more, a bit is road only on a 1-in-frequency draw: ratio 1 gives
		// frequency 2 and about half obstacles, and ratio 3 gives frequency 4 and about 3 in 4.
		if (obstacleRatio >= 1f)
		{
			frequency = (int)(obstacleRatio + 1f); // +1 for = case
			for (int i = startIndex; i < endIndex; ++i)
			{
				if (UnityEngine.Random.Range(0, frequency) == 0)
				{
					bitArray[i] = false;
				}
				else
				{
					bitArray[i] = true;
				}
			}
		}
		else if (Mathf.Approximately(obstacleRatio, 0f))
		{
			// A zero ratio clears the range, so no index in it is an obstacle.
			for (int i = startIndex; i < endIndex; ++i)
			{
				bitArray[i] = false;
			}
		}
		else
		{
			frequency = (int)( 1f / obstacleRatio) + 1; // do +1 to assure that case 0 != always obstacle
			// Below 1, a bit is an obstacle only on a draw of 1: ratio 0.25 gives frequency (int)4
			// + 1 = 5, so about 1 in 5 indices are obstacles.
			for (int i = startIndex; i < endIndex; ++i)
			{
				if (UnityEngine.Random.Range(0, frequency) == 1)
				{
					bitArray[i] = true;
				}
				else
				{
					bitArray[i] = false;
				}
			}
		}
	}
	#endregion
	
	#region position methods
	/// <summary>
	/// Snaps the newest active module onto the one before it; this needs at least two active
	/// modules.
	/// </summary>
	public void AlignLastModule(string which = "")
	{
		int count = activeModules.Count;
		AlignTwoModules(count-2,count-1,which);
	}
	
	/// <summary>
	/// Matches hooks by the lower-cased name "hook" + which, so "Left" matches a transform named
	/// "HookLeft", and a null which matches only "hook". The second module takes the matching
	/// hook's world position and rotation, and the last match wins.
	/// </summary>
	public void AlignTwoModules(int firstIndex, int secondIndex, string which = "")
	{
		// initialization
		if (which != null)
		{
			which = which.ToLower();
		}
	
		// get all the hooks
		var hooks = GetAllHooks(activeModules[firstIndex]);
	
		for (int i = 0; i < hooks.Length; ++i)
		{
			if (hooks[i].name.ToLower() == "hook" + which)
			{
				activeModules[secondIndex].transform.position = hooks[i].position;
				activeModules[secondIndex].transform.rotation = hooks[i].rotation;
			}
		}
	}
	#endregion
	
	#region pooling
	/// <summary>
	/// Tops up the pool for a prefab to count instances and adds the new ones to inactiveModules.
	/// It returns only the new instances, or null for a non-positive count or an already large
	/// enough pool; a pool of 9 asked for 12 makes 3 more.
	/// </summary>
	public LevelModule[] CreateObjectPool(LevelModule obj, int count = 1, bool delayDeactivate = true)
	{
		if (count <= 0)
		{
			return null;
		}
		
		// if a pool for this obj already exists
		if (pooledModules.ContainsKey(obj))
		{
			// if the pool for this object is smaller than wanted, increase it, else no need
			int poolSize = pooledModules[obj];
			if (poolSize < count)
			{
				count -= poolSize;
			}
			else // pool already exists for this
			{
				return null;
			}
			
			pooledModules[obj] += count;
		}
		else // doesn't contain the assigned prefab yet
		{
			pooledModules.Add(obj, count);
		}
		
		// Cleared by the delayed deactivation, so DoLoadFirstModules does not start while new
		// instances are still active.
		pooling = true;
		
		LevelModule[] modules = new LevelModule[count];
		for (int i = 0; i < count; ++i)
		{
			modules[i] = InstantiateModule(obj, new Vector3(0,0,10), Quaternion.identity);
			inactiveModules.Add(modules[i]);
		}
		
		// don't deactive until the FIRST active... otherwise Awakes of scripts are never called
		// technically awake is done here, but start is where the
		// activation matters
		if (delayDeactivate)
		{
			StartCoroutine(this.DeactivateModules(modules[0]));
			for (int i = 1; i < modules.Length; ++i)
			{
				modules[i].gameObject.SetActive(false);
			}
		}
		else// deactivate, this case is only used for initial load (empty screen)
		{
			for (int i = 0; i < count; ++i)
			{
				modules[i].gameObject.SetActive(false);
			}
			pooling = false;
		}
				
		return modules;
	}
	
	/// <summary>
	/// Waits one frame, deactivates every given module, then clears pooling.
	/// </summary>
	IEnumerator DeactivateModules(LevelModule[] objs)
	{
		// wait 1 frame
		yield return null;
		
		for (int i = 0; i < objs.Length; ++i)
		{
			objs[i].go.SetActive(false);
		}

		pooling = false;
	}
	
	/// <summary>
	/// CreateObjectPool starts this single-module form for its first new instance.
	/// </summary>
	IEnumerator DeactivateModules(LevelModule objs)
	{
		// wait 1 frame
		yield return null;
		
		objs.go.SetActive(false);

		pooling = false;
	}
	
	#endregion
	
	#region module instantiation
	
	/// <summary>
	/// Clamps count on finite tracks to the modules left, e.g. totalModules 50 with 48 loaded
	/// allows 2. When modulesLoaded equals totalModules the final module replaces the queued pick,
	/// and once doneLoading is set the loop loads nothing.
	/// </summary>
	public void LoadModules(int count)
	{
		if (totalModules != 0)
		{
			if (modulesLoaded > totalModules)
			{
				return;	
			}
			else
			{
				count = Mathf.Min(count, totalModules-modulesLoaded);
			}
		}
		
		if (count <= 0)
		{
			return;
		}
		
		for (int i = 0; i < count; ++i)
		{
			if (doneLoading)
			{
				continue;	
			}
			
			if (modulesLoaded == totalModules)
			{
				nextModule = finalModule;
			}
			
			LoadModule();
			
			if (totalModules != 0 && modulesLoaded >= totalModules)
			{
				break;
			}
		}
	}
	
	// only used when building adhoc levels
	public void LoadModule(bool loadObstacle)
	{
		// either keep generating modules until we get one to load or _maxRandomLoops get generated.
		if (!loadObstacle)
		{
			// Draws road modules up to 10 times, looking for one whose obstacle flag is clear;
			// after 10 misses the last draw is kept.
			for (int i = 0; i < 10; ++i)
			{
				nextModule = GetRandomRoadModule();
				if (!nextModule.obstacle)
				{
					break;	
				}
			}
		}
		else
		{
			nextModule = GetRandomRoadModule();
		}
		
		LoadModule();
	}
	
	/// <summary>
	/// Places nextModule after the last active module, reusing an inactive instance with the same
	/// prefab ID or instantiating one; the very first module goes at the origin. It then updates
	/// counters, may switch set, queues the next pick and raises OnModuleLoaded.
	/// </summary>
	public void LoadModule()
	{
		bool shouldInstantiate = true;
		
		// attach at the end of the last module
		int lastModule = activeModules.Count;
		if (lastModule > 0)
		{
			// get appropiate hooks
			var hooks = GetAllHooks(activeModules[lastModule - 1]);
			
			if (hooks.Length == 0)
			{
				// If the last module has no hooks, nothing is loaded or counted.
				return;
			}

			// for each hook
			foreach (var hook in hooks)
			{
				shouldInstantiate = true;
				// search through the inactive modules first
				for (int i = 0; i < inactiveModules.Count; ++i)
				{
					// found the correct module!
					if (inactiveModules[i].GetPrefabID() == nextModule.GetPrefabID())
					{
						// need to move module to proper position first
						lastLoadedModule = inactiveModules[i];
						
						lastLoadedModule.transform.localPosition = hook.position;
						lastLoadedModule.transform.localRotation = hook.rotation;
						
						// activate and remove from inactive list
						lastLoadedModule.go.SetActive(true);
						shouldInstantiate = false;
						
						inactiveModules.RemoveAt(i);
						
						break;		
					}
				}
				
				if (shouldInstantiate)
				{
					lastLoadedModule = InstantiateModule(nextModule, hook.position, hook.rotation);
				}
			}
		}
		else
		{
			lastLoadedModule = InstantiateModule(nextModule, Vector3.zero, Quaternion.identity);
		}
		
		// add to active modules
		activeModules.Add(lastLoadedModule);
		++modulesLoaded;
		
		// Only the main hook's local z counts toward trackLength; a module with only side hooks
		// adds nothing.
		if (lastLoadedModule.hook != null)
		{
			trackLength += lastLoadedModule.hook.localPosition.z;
		}
		
		// check if the loaded module has a moduleswitch
		if (lastLoadedModule.moduleSetSwitch && lastLoadedModule.moduleSetNumber != levelModuleSet)
		{
			SetLevelSet(lastLoadedModule.moduleSetNumber);
		}
		
		QueueNextModule();
		
		if (OnModuleLoaded != null)
		{
			OnModuleLoaded.Invoke(lastLoadedModule);
		}
	}
	
	/// pos and rot optional
	public LevelModule InstantiateModule(LevelModule obj, Vector3 pos = default(Vector3), Quaternion rot = default(Quaternion))
	{
		var temp = Object.Instantiate(obj, pos, rot) as LevelModule;
		
		// Tags the clone with the source's prefab ID, so pool lookups by GetPrefabID match it back
		// to its prefab.
		temp.prefabID = obj.GetPrefabID();

		// Forces the clone active in case the source was saved inactive.
		if (!temp.gameObject.activeSelf)
		{
			temp.gameObject.SetActive(true);
		}
		return temp;
	}
	#endregion
	
	#region module decision handling
	
	/// <summary>
	/// A milestone at index modulesLoaded takes priority over the random pick.
	/// </summary>
	private void QueueNextModule()
	{
		if (IsNextModuleMilestone())
		{
			nextModule = GetMilestone(modulesLoaded);
		}
		else
		{
			nextModule = GetNextModule();
		}
	}
	
	/// <summary>
	/// Returns null when no milestone has this index, ending the scan early at the first larger
	/// index.
	/// </summary>
	public LevelModule GetMilestone(int index)
	{
		for (int i = 0; i < _milestones.Count; ++i)
		{
			if (_milestones[i].index == index)
			{
				return _milestones[i].module;	
			}
			else if (_milestones[i].index > index)
			{
				break;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Compares the prefab IDs of the last placed module and the queued one; both must be set.
	/// </summary>
	public bool IsNextModuleSame()
	{
		if (lastLoadedModule.GetPrefabID() == nextModule.GetPrefabID())
		{
			return true;	
		}
		else
		{
			return false;	
		}
	}
	
	/// <summary>
	/// Picks an obstacle when the bit array or forceObstacleEveryNth asks for one, an obstacle
	/// prefab exists, at least one module is loaded and the last module isn't a set switch. Without
	/// allowObstacleTiling, a second obstacle in a row becomes a road pick. A failed NoTileAfter,
	/// maxNumberOnScreen or minTileGap rule falls back to a random road module that is not
	/// rechecked.
	/// </summary>
	private LevelModule GetNextModule()
	{
		LevelModule newModule;
		int index = 0;
		
		int obstacleModulesCount = this.currentModuleSet.obsacleLevelModules.Count;
		
		// determine obs.
		bool obs = IsNextModuleObstacle();
		// see if we force obstacle every nth
		if (forceObstacleEveryNth > 0)
		{
			if ((modulesLoaded+1) % forceObstacleEveryNth == 0)
			{
				obs = true;
			}
		}
		// grab a road of obstacle module
		if (obs && modulesLoaded > 0 && obstacleModulesCount > 0 && !IsCurrentModuleModuleSetSwitch())
		{
			if (allowObstacleTiling || !IsCurrentModuleObstacle())
			{
				index = UnityEngine.Random.Range(0, obstacleModulesCount);
				newModule = this.currentModuleSet.obsacleLevelModules[index];
			}
			else
			{
				index = UnityEngine.Random.Range(0, currentModuleSet.roadLevelModules.Count);
				newModule = this.currentModuleSet.roadLevelModules[index];
			}
		}
		else
		{
			index = UnityEngine.Random.Range(0, currentModuleSet.roadLevelModules.Count);
			newModule = this.currentModuleSet.roadLevelModules[index];
		}
		
		if (lastLoadedModule != null)
		{
			if (!IsAllowedAfterModule(newModule, lastLoadedModule))
			{
				return GetRandomRoadModule();
			}
		}
		
		// save CPU cycles if tile reqs not specified
		// If the new loaded module requires a minimum tile gap, check to see if the previously loaded module same kind... then maybe load it again, if not, try again!?
		if (newModule.minTileGap > 0 || newModule.maxNumberOnScreen > 0 && ModuleCount(newModule.GetPrefabID()) >= newModule.maxNumberOnScreen)
		{
			// in the case of an obstacle module... that is the last option, return the random module...
			if (obs && obstacleModulesCount == 1)
			{
				return GetRandomRoadModule();
			}
			
			if (newModule.maxNumberOnScreen > 0 && ModuleCount(newModule.GetPrefabID()) >= newModule.maxNumberOnScreen)
			{
				return GetRandomRoadModule();
			}
			
			// check to see if this module type has a module following rule (i.e. if this is true, we need to check then)
			int modulesLoaded = activeModules.Count;
			if (modulesLoaded >= newModule.minTileGap)
			{
				// Looks back minTileGap modules from the end; a gap of 2 checks the last two
				// active modules, and a match swaps in a random road module.
				for (int i = 1; i <= newModule.minTileGap; ++i)
				{
					if (activeModules[modulesLoaded - i].GetPrefabID() == newModule.GetPrefabID())
					{
						newModule = GetRandomRoadModule();
						break; // since we now have a module, we don't need to keep calling stuff
					}
				}
			}
		}
		return newModule;
	}
	
	/// <summary>
	/// Counts active modules whose object name starts with the given text, compared ordinally.
	/// </summary>
	public int ModuleCount(string moduleName)
	{
		int count = 0;
		for (int i = 0; i < activeModules.Count; ++i)
		{
			if (activeModules[i].name.StartsWith(moduleName, System.StringComparison.Ordinal))
			{
				++count;
			}
		}
		return count;
	}
	
	public int ModuleCount(int prefabID)
	{
		int count = 0;
		for (int i = 0; i < activeModules.Count; ++i)
		{
			if (activeModules[i].GetPrefabID() == prefabID)
			{
				++count;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Wraps past the array end, e.g. with 1028 bits, index 1030 reads bit 2.
	/// </summary>
	public bool IsNextModuleObstacle()
	{
		if (bitArray.Length <= modulesLoaded)
		{
			return bitArray[modulesLoaded % bitArray.Length];
		}
		return bitArray[modulesLoaded];
	}
	
	public bool IsModuleObstacle(int index)
	{
		if (bitArray.Length <= index)
		{
			return bitArray[index % bitArray.Length];
		}
		return bitArray[index];
	}
	
	/// <summary>
	/// Returns false before any module has been loaded.
	/// </summary>
	public bool IsCurrentModuleObstacle()
	{
		if (lastLoadedModule != null)
		{
			return lastLoadedModule.obstacle;
		}
		else
		{
			return false;
		}
	}
	
	public bool IsCurrentModuleModuleSetSwitch()
	{
		if (lastLoadedModule != null)
		{
			return lastLoadedModule.moduleSetSwitch;
		}
		else
		{
			return false;
		}	
	}
	
	public bool IsActiveModuleObstacle(int index)
	{
		if (index >= activeModules.Count)
		{
			return false;	
		}
		else
		{
			return activeModules[index].GetComponent<LevelModule>().obstacle;
		}
	}
	
	/// <summary>
	/// Returns -1 when every active module is an obstacle or none are active.
	/// </summary>
	public int GetFirstActiveRoadModule()
	{
		for (int i = 0; i < activeModules.Count; ++i)
		{
			if (!IsActiveModuleObstacle(i))
			{
				return i;
			}
		}
		return -1;
	}
	
	public bool IsNextModuleMilestone()
	{
		if (GetMilestone(modulesLoaded) != null)
		{
			return true;	
		}
		else
		{
			return false;	
		}
	}
	
	/// <summary>
	/// Reuses or instantiates the module, faces it along the first module's forward, and moves it
	/// back by its own first hook turned into world space, so that hook lands on the old front's
	/// position. With no active modules, it loads nextModule instead and ignores the argument.
	/// </summary>
	public void InsertModuleAtStart(LevelModule module)
	{
		// Be sure that we don't load the next one exactly!
		LevelModule newModule = null;
		
		// select our first module or insert a temporary first module
		bool instantiateNeeded = true;
		
		int loaded = activeModules.Count;
		if (loaded > 0)
		{
			Vector3 origLocalPos = activeModules[0].transform.position;
			Vector3 origForward = activeModules[0].transform.forward;
			
			for (int i = 0; i < inactiveModules.Count; ++i)
			{
				if (inactiveModules[i].GetPrefabID() == module.GetPrefabID())
				{
					newModule = inactiveModules[i];
					newModule.gameObject.SetActive(true);
					instantiateNeeded = false;
					
					inactiveModules.Remove(inactiveModules[i]);
					
					break;		
				}
			}
			
			if (instantiateNeeded)
			{
				newModule = InstantiateModule(module);
			}
			
			// set the temp module forward to match the first module
			newModule.transform.forward = origForward;
			
			// assign correct position based on hook
			Transform[] hooks = GetAllHooks(newModule);
			// Needs at least one hook; a hook 10 units ahead on z puts the new module 10 units
			// behind the old front along its forward.
			Vector3 distanceToPrev = newModule.transform.TransformDirection(hooks[0].localPosition);
			newModule.transform.localPosition = origLocalPos - distanceToPrev;
		}
		else
		{
			// oops there was nothing in the activeModules!!!  now load this module
			LoadModule();
			return;
		}
		
		// Not counted in modulesLoaded or trackLength, and OnModuleLoaded is not raised.
		activeModules.Insert(0, newModule);
	}
	
	public void InsertRoadModuleAtStart()
	{
		// Inserts the first road module of the set named by the front module's
		// previousModuleSetNumber.
		LevelModule curFirstModule = activeModules[0].GetComponent<LevelModule>();
		InsertModuleAtStart(moduleSets[curFirstModule.previousModuleSetNumber].roadLevelModules[0]);
	}
	#endregion
	
	#region module mutation
	public void UnloadFirstModule()
	{
		UnloadModule(0);
	}
	
	public LevelModule Modules(int index) // infinity screen calls this
	{
		if (index >= activeModules.Count)
		{
			return null;	
		}
		else
		{
			return activeModules[index].GetComponent<LevelModule>();
		}
	}
	
	/// <summary>
	/// Deactivates the module and moves it to the inactive pool. Index 0 posts FirstModuleUnloaded
	/// and other indices post ModuleUnloaded, then OnModuleUnloaded receives the old index; indices
	/// past the end are ignored.
	/// </summary>
	public void UnloadModule(int moduleNumber)
	{
		
		if (moduleNumber >= activeModules.Count)
		{
			return;
		}
		
		activeModules[moduleNumber].gameObject.SetActive(false);
		inactiveModules.Add(activeModules[moduleNumber]);
		
		activeModules.RemoveAt(moduleNumber);
		if (moduleNumber == 0)
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "FirstModuleUnloaded");
		}
		else
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "ModuleUnloaded");
		}
		
		if(OnModuleUnloaded != null)
		{
			OnModuleUnloaded.Invoke(moduleNumber);
		}
	}
	
	public bool IsModuleLast(int index)
	{
		if (activeModules.Count - 1 == index)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// While paused, it only unloads the front and records a debt in modulesToLoad. Otherwise it
	/// loads one module when the track is short, loads the final module once at the end, and
	/// afterwards swaps an obstacle front for a road module; the front is unloaded when done or
	/// when more than modulesOnScreen are active.
	/// </summary>
	public void MoveToNextModule(float unloadWaitTime = 0.0f)
	{
		// push our first module into inactive modules

		if (loadingPaused)
		{
			++modulesToLoad;
			UnloadFirstModule();
		}
		else
		{
			// is this the last one?
			if (totalModules == 0 || modulesLoaded < totalModules)
			{
				// if the activeModules count drops to modulesOnScreen or below we should load 1
				// new module each time we increment one forward
				if (activeModules.Count <= modulesOnScreen)
				{
					LoadModule();	
				}
			}
			else if (!doneLoading)
			{
				if (finalModule != null && nextModule != finalModule)
				{
					nextModule = finalModule;
					LoadModule();
				}
				
				// Set even without a final module, so this branch runs once.
				doneLoading = true;
			}
			else if (IsActiveModuleObstacle(0))
			{
				UnloadFirstModule();
				InsertModuleAtStart(moduleSets[levelModuleSet].roadLevelModules[0]);
			}
			
			if (doneLoading || activeModules.Count > modulesOnScreen)
			{
				if (unloadWaitTime > 0.0f)
					Invoke("UnloadFirstModule", unloadWaitTime);
				else
					UnloadFirstModule();
			}
		}
	}

	public void PauseLoading()
	{
		loadingPaused = true;	
	}
	
	/// <summary>
	/// Loads one module per paused unload, with the loop bound fixed at the starting debt; a corner
	/// module re-pauses loading and stops the loop, leaving the rest in modulesToLoad.
	/// </summary>
	public void UnPauseLoading()
	{
		loadingPaused = false;	
		
		for (int i = modulesToLoad, j = 0; j < i; ++j)
		{
			if (loadingPaused)
			{
				break;
			}
			
			LoadModule();
			if (lastLoadedModule.corner)
			{
				PauseLoading();
			}
			--modulesToLoad;
		}
	}
	#endregion
	
	#region getters
	public int Count
	{
		get
		{
			return activeModules.Count;
		}
	}
	
	/// <summary>
	/// The list indexer throws if levelModuleSet is out of range.
	/// </summary>
	public LevelModuleSet currentModuleSet 
	{
		get
		{
			return moduleSets[levelModuleSet];
		}
	}

	public LevelModule GetLastActiveModule()
	{
		var activeCount = activeModules.Count;
		if (activeCount > 0)
		{
			return GetActiveModule(activeCount - 1);
		}
		return null;
	}

	public LevelModule GetLastInactiveModule()
	{
		var inactiveCount = inactiveModules.Count;
		if (inactiveCount > 0)
		{
			return GetInactiveModule(inactiveCount - 1);
		}
		return null;
	}
	
	public LevelModule GetInactiveModule(int index)
	{
		if (index >= inactiveModules.Count)
		{
			return null;
		}
		return inactiveModules[index];
	}
	
	public LevelModule GetActiveModule(int index)
	{
		if (index >= activeModules.Count)
		{
			return null;
		}
		return activeModules[index];
	}
	
	public LevelModule GetActiveLevelModule(int index)
	{
		return GetActiveModule(index);
	}
	
	public LevelModule GetLastLoadedModule()
	{
		return lastLoadedModule;
	}
	

	
	/// <summary>
	/// Needs at least one road module in the current set; the integer Random.Range excludes the
	/// upper bound.
	/// </summary>
	public LevelModule GetRandomRoadModule()
	{
		return currentModuleSet.roadLevelModules[UnityEngine.Random.Range(0, currentModuleSet.roadLevelModules.Count)];
	}

	public LevelModule GetRandomObstacleModule()
	{
		return currentModuleSet.obsacleLevelModules[UnityEngine.Random.Range(0, currentModuleSet.obsacleLevelModules.Count)];
	}
	
	public int GetActiveModuleIndex(Transform module)
	{
		for (int i = 0; i < activeModules.Count; ++i)
		{
			if (activeModules[i].transform == module)
			{
				return i;
			}
		}
		return -1;
	}
	
	public int GetActiveModuleIndex(LevelModule module)
	{
		for (int i = 0; i < activeModules.Count; ++i)
		{
			if (activeModules[i] == module)
			{
				return i;
			}
		}
		return -1;
	}

	// returns off arbitrary module, so needs to return Transform[]
	private Transform[] GetAllHooks(Transform module)
	{
		// Returns null when the transform has no LevelModule.
		LevelModule tempModule = module.GetComponent<LevelModule>();
		if (tempModule != null)
		{
			return GetAllHooks(tempModule);
		}
		return null;
	}

	/// <summary>
	/// Collects the non-null hooks in the fixed order main, left, right; the first pass sizes the
	/// array exactly, so main plus right gives length 2.
	/// </summary>
	private Transform[] GetAllHooks(LevelModule module)
	{
		int hooksCount = 0;
		
		Transform hook = module.hook;
		if (hook != null)
		{
			++hooksCount;
		}
		
		Transform hookLeft = module.hookLeft;
		if (hookLeft != null)
		{
			++hooksCount;
		}
		
		Transform hookRight = module.hookRight;
		if (hookRight != null)
		{
			++hooksCount;
		}
		
		Transform[] hooks = new Transform[hooksCount];
		
		hooksCount = 0;
		if (hook != null)
		{
			hooks[hooksCount] = hook;
			++hooksCount;
		}
		
		if (hookLeft != null)
		{
			hooks[hooksCount] = hookLeft;
			++hooksCount;
		}
		
		if (hookRight != null)
		{
			hooks[hooksCount] = hookRight;
			++hooksCount;
		}
		
		return hooks;
	}
	#endregion
	#region misc methods
	
	/// <summary>
	/// Stops pending unloads and coroutines, pools every active module, resets counters, and
	/// restores the module sets and starting set; nothing is loaded, so the track stays empty until
	/// modules are loaded again.
	/// </summary>
	public void ResetLevel()
	{
		CancelInvoke();
		StopAllCoroutines();
		
		// Unloading from the back keeps lower indices valid as the list shrinks; only the last
		// call, at index 0, posts FirstModuleUnloaded.
		for (int i = activeModules.Count-1; i >= 0; --i)
		{
			UnloadModule(i);
		}
		
		trackLength = 0;
		modulesToLoad = 0;
		doneLoading = false;

		moduleSets = new List<LevelModuleSet>();
		
		for (int i = 0; i < originalModuleSets.Count; ++i)
		{
			moduleSets.Add((LevelModuleSet)originalModuleSets[i].Clone());
		}
		
		SetLevelSet(origLevelModuleSet);
		
		modulesLoaded = startModuleIndex;
	}
	
	/// <summary>
	/// Endless whenever totalModules is zero or negative.
	/// </summary>
	public bool IsEndless
	{
		get
		{
			if (totalModules > 0)
			{
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// Returns true unless the previous module's prefab ID appears in module's NoTileAfter list; a
	/// null list allows any predecessor.
	/// </summary>
	public bool IsAllowedAfterModule(LevelModule module, LevelModule previousModule)
	{
		if (module.NoTileAfter == null)
		{
			return true;
		}
		
		for(int i=0; i < module.NoTileAfter.Length; i++)
		{
			if (previousModule.GetPrefabID() == module.NoTileAfter[i].GetPrefabID())
			{
				return false;
			}
		}
		
		return true;
	}
	#endregion
}
