using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds a list of effects that are instantiated lazily on first use and then reused in place for
/// every later play.
/// </summary>
public class FXHandler : MonoBehaviour {

	[System.Serializable]
	public class CharacterFX{
		public Transform fx;
		[HideInInspector]public bool instanced = false;
		public FxController fxController;
		public float duration = 0.5f;
	}

	public List<CharacterFX> fxList = new List<CharacterFX>();

	public void PlayLevelUpFx(){
		PlayFX (Singlet<GameState>.Instance.characterLevel + 1);
	}

	public void PlayFxFromAnim(int index = 0){
		PlayFX (index,true);
	}
		
	/// <summary>
	/// index must be within fxList, since it is not range-checked. Without a parent, posOffset is
	/// added to this object's world position and rotOffset to its world rotation.
	/// </summary>
	public void PlayFX(int index = 0,bool deactivateWhenDone = true, Vector3 posOffset = default(Vector3), Vector3 rotOffset = default(Vector3), Transform parent = null){


		CharacterFX characterFX = fxList [index];
		if (!characterFX.instanced) {
			//instantiate efx that is in list (luxury in only instantiating when needed, FOR MEMORY MAN!)
			characterFX.fx = (Transform)Instantiate (characterFX.fx);
			characterFX.fxController = characterFX.fx.GetComponent<FxController> ();
			characterFX.instanced = true;
		}
		


		GameObject fxChildGo = characterFX.fx.gameObject;
		//position the fx
		if (parent != null) {
			//change and fx parent if it doesn't match the one we want to put it under
			if (characterFX.fx.parent != parent)
				characterFX.fx.parent = parent;
			
			//then set the transform values to zero so the parent can drive it.
			characterFX.fx.localPosition = Vector3.zero + posOffset;
			characterFX.fx.localRotation = Quaternion.Euler (rotOffset);

		} else {
			// localPosition takes a world position here, which only matches while the effect has
			// no parent.
			characterFX.fx.localPosition = transform.position + posOffset;

			//this would change the rotation of the scale z to 180
			characterFX.fx.localRotation = Quaternion.Euler (transform.rotation.eulerAngles + rotOffset);
		}

		if(!fxChildGo.activeSelf)
			characterFX.fx.gameObject.SetActive (true);	

		//play the CharacterFX's fxController and the effects with the material on it
		if (characterFX.fxController != null) {
			// When a controller is present, it decides timing itself and duration is ignored.
			characterFX.fxController.PlayFX (deactivateWhenDone);

		} else {
			//just activate it for control's sake
			if(deactivateWhenDone)
				StartCoroutine(DeactivateWhenDone(index, characterFX.duration));
		}

	}

	public void StopFX(int index){

		// An effect that was never instantiated but has a controller assigned would stop the
		// prefab's controller.
		if (fxList [index].fxController != null) {
			fxList [index].fxController.StopFX ();

		} else if (fxList[index].instanced){
			//just deactivate it for control's sake
			GameObject go = fxList[index].fx.gameObject;
			if(go.activeSelf)
			   go.SetActive(false);

		}

	}

	public void StopAllFX(){
		for (int i = 0; i < fxList.Count; i++) {
			StopFX (i);
		}
	}

	IEnumerator DeactivateWhenDone(int index, float delayTime = 1f){

		yield return Yielders.Get(delayTime);

		StopFX (index);
		
	}






}
