/*
 * Holds serialized references for one level on a map: its id, scene transforms, the button, the
 * objective markers and a status.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LevelMapPoint 
{
	public int levelID;
	public Transform point;
	public Transform line;
	public Transform number;
	public Transform numberShadow;
	public UILevelButton button;
	public Transform[] objectives;
	public LevelMapPointStatus status;
}
