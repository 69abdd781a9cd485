/*
 * Rebuilds each skinned mesh found under obj as a new object under root, one per renderer, and
 * returns them in the order found. Each copy shares the source mesh and materials, but its bones
 * are the transforms under root whose names match the source bones; a bone with no match is left
 * null. The source can then be deactivated so that only the copies show.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SkinnedMeshTools {
	public static List<GameObject> AddSkinnedMeshTo( GameObject obj, Transform root, bool hideFromObj = true ) {
		List<GameObject> newObjs = new List<GameObject>();

		SkinnedMeshRenderer[] renderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach ( var r in renderers ) {
			newObjs.Add( ProcessBonedObject( r, root) );
		}

		if( hideFromObj ) {
			obj.SetActive( false );
		}
		return newObjs;
	}

	private static GameObject ProcessBonedObject (SkinnedMeshRenderer ThisRenderer, Transform root) {
		GameObject ThisNewGObj = new GameObject( ThisRenderer.gameObject.name );
		ThisNewGObj.transform.parent = root;
		SkinnedMeshRenderer ThisNewRenderer = ThisNewGObj.AddComponent ( typeof ( SkinnedMeshRenderer ) ) as SkinnedMeshRenderer;

		Transform[] ThisNewBones = new Transform[ThisRenderer.bones.Length];
		for ( int i = 0; i < ThisRenderer.bones.Length; i ++ ) {
			ThisNewBones[i] = FindChildByName( ThisRenderer.bones[i].name, root);
		}

		ThisNewRenderer.bones = ThisNewBones;
		ThisNewRenderer.sharedMesh = ThisRenderer.sharedMesh;
		ThisNewRenderer.sharedMaterials = ThisRenderer.sharedMaterials;
		
		return ThisNewGObj;
	}

	/// <summary>
	/// Checks the node itself before its children, so when names repeat the first match in
	/// depth-first order wins.
	/// </summary>
	static Transform FindChildByName (string ThisName, Transform ThisGObj) {
		if (ThisGObj.name == ThisName) {
			return ThisGObj.transform;
		}
		
		foreach (Transform ChildGObj in ThisGObj) {
			Transform theTransform = FindChildByName(ThisName, ChildGObj);
			if (theTransform != null)
				return theTransform;
		}
		return null;
	}
}
