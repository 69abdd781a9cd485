/*
 * A level piece that owns per-lane point sets and randomises its look on each enable. Awake finds
 * the hook and builds a LanePointSet for each enabled lane. OnEnable reactivates every generic
 * point and may mirror a reversable module by flipping the hook's y and turning its mesh 180
 * degrees. It may also shift the module by a random offset taken from allowedOffset, and it
 * randomly toggles hideable objects. Points returns a lane's point set for a path type.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelModule : Instancable {
	public Transform hook;
	public Transform hookLeft;
	public Transform hookRight;
	public bool obstacle;
	public bool corner;
	public bool reversable;
	public Transform pointGroup;
	public Transform reversableObject;

	public int minTileGap;
	public Transform[] doNotTileAfter;
	public LevelModule[] NoTileAfter;
	public bool moduleSetSwitch;
	public int moduleSetNumber;
	public int previousModuleSetNumber;
	public int maxNumberOnScreen;
	public Vector3 allowedOffset = Vector3.zero;
	public bool randomlyShowHideableObjects;
	public GameObject[] hideableObjects;
	public bool reversed;
	public GameObject offsetFacade;
	public int counter;
	/// <summary>
	/// Offset applied by the last OnEnable, or zero when none was applied.
	/// </summary>
	private Vector3 _appliedOffset = Vector3.zero;
	public Vector3 appliedOffset {
		get { return _appliedOffset; }
		set { _appliedOffset = value; }
	}
	public bool leftLane = true;
	public bool centerLane = true;
	public bool rightLane = true;
	private LanePointSet left;
	private LanePointSet center;
	private LanePointSet right;
	/// <summary>
	/// Replaced in Awake by every value of the Lane enum.
	/// </summary>
	private Lane[] laneValues = new Lane [3];
	private LevelBuilder levelBuilder;


	protected override void Awake() {
		base.Awake();
		if (hook == null) hook = transform.Find("hook");
		if (hook == null) hook = transform.Find("hooks/hook");
		// Lane folders are searched under this transform, which defaults to the module itself.
		if (pointGroup == null) pointGroup = transform;
		if (leftLane) left = new LanePointSet(pointGroup, Lane.Left);
		if (centerLane) center = new LanePointSet(pointGroup, Lane.Center);
		if (rightLane) right = new LanePointSet(pointGroup, Lane.Right);
		laneValues = (Lane[])System.Enum.GetValues(typeof(Lane));
		if (this.reversable && this.reversableObject == null){
			// by convention this is 'mesh'
			this.reversableObject = transform.Find("Mesh");
			if (this.reversableObject == null) this.reversableObject = transform.Find("mesh");
		}
		this.reversed = false;
	}

	void OnEnable(){

		levelBuilder = Singlet<LevelBuilder>.Instance;
		ActivateAllPoints();
		if (reversable && reversableObject != null) {
			Vector3 pos = hook.localPosition;
			// Even odds. A 1 flips the module if it isn't flipped and a 0 restores it if it is.
			// Each flip negates the hook's y, so reversed must track which height it holds.
			if (Random.Range(0, 2) == 1) {
				if (!reversed){
					hook.localPosition = new Vector3(pos.x,  -pos.y, pos.z);
					reversableObject.localRotation = Quaternion.Euler(new Vector3(0,180,0));
					reversableObject.localPosition = hook.localPosition;
					reversed = true;
				}
			}
			else if (reversed){ 
				hook.localPosition = new Vector3(pos.x,  -pos.y , pos.z);
				reversableObject.localRotation = Quaternion.identity;
				reversableObject.localPosition = Vector3.zero;
				reversed = false;
			}
		}
		// Offsets only non-obstacle modules, once more than two are loaded and when the last
		// active module isn't an obstacle. With a frequency of 0.25, Range(0,4) returns 0 one time
		// in four.
		if (!obstacle && levelBuilder.offsetModuleFrequency != 0 && allowedOffset != Vector3.zero
			&& levelBuilder.modulesLoaded > 2 && Random.Range(0, Mathf.CeilToInt(1.0f/levelBuilder.offsetModuleFrequency)) == 0
			&& levelBuilder.activeModules.Count > 0 && !levelBuilder.activeModules[levelBuilder.activeModules.Count - 1].GetComponent<LevelModule>().obstacle)
				{
				// rnd 0 keeps the position; 1 shifts vertically with a random sign; 2 shifts along
				// the module's forward z. rnd 3, or a chosen axis that is zero, applies both
				// components rotated into the module's space.
				int rnd = Random.Range(0,4);
				appliedOffset = Vector3.zero;
				if (rnd != 0){
					int sign = 1;
					if (Random.Range(0, 2) == 1) sign = -1;
					if (rnd == 1 && allowedOffset.y != 0) appliedOffset = new Vector3(0, allowedOffset.y*sign, 0);
					else if (rnd == 2 && allowedOffset.z != 0) appliedOffset = transform.TransformDirection(new Vector3(0, 0, allowedOffset.z));
					else appliedOffset = transform.TransformDirection(new Vector3(0, allowedOffset.y*sign, allowedOffset.z));
					transform.localPosition += appliedOffset;
					if (appliedOffset.y > 0){
						// The facade is shown only for a purely upward shift.
						if (appliedOffset.z == 0 && offsetFacade != null) offsetFacade.SetActive(true);
					}
				}
			}
		else {
			if (offsetFacade != null) offsetFacade.SetActive(false);
			appliedOffset = Vector3.zero;
		}
		if (this.randomlyShowHideableObjects && this.hideableObjects.Length != 0){
			for (int i = 0; i < hideableObjects.Length; i++){
				if (Random.Range(0,2) == 1 ) hideableObjects[i].SetActive(true);
				else  hideableObjects[i].SetActive(false);
			}
		}
		counter++;
	}

	public void ActivateAllPoints(PathType typeOfPath = PathType.Generic) {
		foreach (Lane whichLane in laneValues) {
			PointSet set = Points(whichLane, typeOfPath);

			if (set != null) {
				foreach (Point point in set.GetPoints()) {
					if (point != null) { point.pointActive = true; point.currentWorldItem = null; }
				}
			}
		}
	}

	/// <summary>
	/// A lane that is disabled or unbuilt falls back to the centre set, so asking for Left with
	/// leftLane off returns the centre points.
	/// </summary>
	public PointSet Points(Lane whichLane, PathType typeOfPath = PathType.Generic) {
		if (whichLane == Lane.Left && leftLane && left != null) return left.Points(typeOfPath);
		else if (whichLane == Lane.Right && rightLane && right != null) return right.Points(typeOfPath);
		else if (centerLane && center != null) return center.Points(typeOfPath);
		else return null;
	}

	public PointSet Points(PathType typeOfPath = PathType.Generic) {
		// Uses the centre lane only.
		if (centerLane) return center.Points(typeOfPath);
		else return null;
	}

	/// <summary>
	/// Always false.
	/// </summary>
	public bool BranchingExists() { return false; }

	List<Transform> GetChildren(Transform parent) {
		List<Transform> result = new List<Transform>();
		foreach (Transform child in parent) { result.Add(child); }
		return result;
	}
}
