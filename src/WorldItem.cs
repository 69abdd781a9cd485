/*
 * Holds where a placed item sits (lane, point, parent module, offset) and counts how often it has
 * been moved on to a newer module. Every Init overload and OnDisable reset that count, and the
 * Init overloads do so before any OnInit callback runs.
 */
using UnityEngine;

public class WorldItem : Instancable 
{
	public ItemType 	itemType;
	public Vector3		offset;
	public Transform 	parentModule;
	public int			advanceParentModule;
	[EnumFlag]
	public LevelSet 	belongsTo;
	public Lane 		lane;
	public int 			pointIndex = -1;

	protected int advanceParentModuleCount = 0;

	protected virtual void OnDisable()
	{
		ResetParentAdvanceCount();
	}

	public virtual void Init(Lane theLane, int thePointIndex)
	{
		ResetParentAdvanceCount();
		lane = theLane;
		pointIndex = thePointIndex;

		if (OnInit != null)
			OnInit();
	}

	public virtual void Init()
	{
		ResetParentAdvanceCount();
		if (OnInit != null)
			OnInit();
	}

	public virtual void Init(Vector3 position)
	{
		ResetParentAdvanceCount();

		if (OnInit != null)
			OnInit();
	}

	public void ResetParentAdvanceCount()
	{
		advanceParentModuleCount = 0;
	}

	public void AdvanceParent()
	{
		advanceParentModuleCount++;
	}

	public bool CanAdvanceParent()
	{
		// With advanceParentModule 2, counts 0 and 1 allow advancing and 2 does not.
		if(advanceParentModule > advanceParentModuleCount)
		{
			return true;
		}

		return false;
	}
}
