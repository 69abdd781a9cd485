/*
 * Serializable placement data for one milestone item: module, lane, point and options.
 */
using UnityEngine;

[System.Serializable]
public class ItemMilestone
{
	public int			moduleNumber;
	public Lane			lane;
	public int			pointIndex;
	public Transform	item;
	public WorldItem	worldItem;
	public bool			forcePlacement;
	public bool			isInstance;
}
