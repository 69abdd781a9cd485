/*
 * Serializable groups of road and obstacle modules with screen-count and ceiling settings, plus a
 * milestone type that sorts by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelModuleSet : ICloneable
{
	public int		modulesOnScreen = 8;
	public float    ceilingHeight = 20;
	public List<LevelModule> roadLevelModules = new List<LevelModule>();
	public List<LevelModule> obsacleLevelModules = new List<LevelModule>();
	
	public object Clone()
	{
		LevelModuleSet moduleSetCopy = new LevelModuleSet();
		
		moduleSetCopy.modulesOnScreen = modulesOnScreen;
		moduleSetCopy.ceilingHeight = ceilingHeight;
		// The lists are copied, so adding or removing modules in the clone leaves the original
		// lists unchanged; the LevelModule objects are shared.
		moduleSetCopy.roadLevelModules = new List<LevelModule>(roadLevelModules);
		moduleSetCopy.obsacleLevelModules = new List<LevelModule>(obsacleLevelModules);
		
		return moduleSetCopy;
	}
}

[Serializable]
public class LevelModuleMilestone : IComparable
{
	public int				index;
	public LevelModule		module;
	
	// for sorting
	public int CompareTo(object obj)
	{
		// A non-milestone object throws InvalidCastException, and a null one throws
		// NullReferenceException on the next line.
		LevelModuleMilestone sortTarget = (LevelModuleMilestone)obj;
		return index.CompareTo(sortTarget.index);
	}
}
