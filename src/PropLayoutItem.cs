/*
 * Each time it is enabled, shifts local position by offset and adds rotationOffset degrees to
 * local rotation.
 */
using UnityEngine;

public class PropLayoutItem : WorldItem {
	public PropLayoutManager.PropLayoutItemSize size = PropLayoutManager.PropLayoutItemSize.None;
	public Vector3 rotationOffset;

	void OnEnable() {
		transform.localPosition += offset;
		if (rotationOffset != Vector3.zero) {
			transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + rotationOffset);
		}
	}
}
