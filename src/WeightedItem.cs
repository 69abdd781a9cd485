/*
 * Pairs an instancable item with an integer weight, one by default.
 */
using UnityEngine;

[System.Serializable]
public class WeightedItem 
{
	public Instancable worldItem;
	public int weight = 1;
}
