/*
 * Base component for UI items that carry an item type; both Execute overloads only log in debug
 * builds unless a subclass overrides them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;



public class UIItem : MonoBehaviour {
	public UIItemType itemType;

	public virtual void Execute() {
		if (Debug.isDebugBuild) {Debug.Log("Execute is not overridden in UIItem");}
	}
	
	public virtual void Execute(UIEvent e) {
		if (Debug.isDebugBuild) {Debug.Log("Execute is not overridden in UIItem");}
	}
}
