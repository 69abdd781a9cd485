/*
 * For one lane of a module, finds the generic and prop point folders by naming convention and
 * stores their direct children as PointSets keyed by path type. A folder that isn't found adds no
 * entry, and Points then returns null for that type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class LanePointSet
{
	public Transform	module;
	public Lane			id;
	
	public string		laneName;
	public string		laneFolder;
	public Transform	points;
	public Transform	propPoints;
	public Transform	matchPoints;
	
	public Dictionary<PathType, PointSet> pointSets = new Dictionary<PathType, PointSet>();
	
	public LanePointSet(Transform theModule, Lane laneID)
	{
		module = theModule;
		id = laneID;
		
		// Lane.Left gives "left" and folder "leftPoints/", so the lookup path is
		// "leftPoints/leftGenericPoints".
		laneName = Enum.GetName(typeof(Lane), id).ToLower();
		laneFolder = laneName + "Points/";
		
		if (points == null)
		{
			points = module.Find(laneFolder + laneName + "GenericPoints");
		}
		if (points != null)
		{
			pointSets.Add(PathType.Generic, new PointSet(GetChildren(points)));
		}
		
		if (propPoints == null)
		{
			propPoints = module.Find(laneFolder + laneName + "PropPoints");
		}
		if (propPoints != null)
		{
			pointSets.Add(PathType.Prop, new PointSet(GetChildren(propPoints)));
		}
	}
	
	public PointSet Points(PathType typeOfPath)
	{
		PointSet returnSet = null;
		if (pointSets.TryGetValue(typeOfPath, out returnSet))
		{
			return returnSet;
		}
		return null;
	}
	
	private Transform[] GetChildren(Transform parent)
	{
		// Only direct children, in hierarchy order; deeper descendants are ignored.
		int childCount = parent.childCount;
		Transform[] children = new Transform[childCount];
		for (int i = 0; i < childCount; i++)
		{
			children[i] = parent.GetChild(i);
		}
		
		return children;
	}
}
