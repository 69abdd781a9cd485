/*
 * Per-point path data: an availability flag, an item filter mask and names, links to four
 * neighbouring points, and its occupying item.
 */
using UnityEngine;

public class Point : MonoBehaviour {
	public bool pointActive = true;

	public ItemMask itemMask;
	public string[] itemList;

	public Transform previousTransform;
	public Point previousPoint;
	public Transform leftTransform;
	public Point leftPoint;
	public Transform rightTransform;
	public Point rightPoint;
	public Transform nextTransform;
	public Point nextPoint;

	public WorldItem currentWorldItem;
}
