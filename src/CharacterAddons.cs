using UnityEngine;
using System.Collections.Generic;
using System;

// used to spawn things like wings, parachutes and other props that are essentially 
// riding the head etc..
[Serializable]
public class ParentedAddon
{
	public Transform addon;
	public Transform parentJoint;
}

public class CharacterAddons : MonoBehaviour {

    public List<ParentedAddon> parentedAddons = new List<ParentedAddon>();

    // these are for addons that need to use the skeleton of the player.
    public List<Transform> skinnedAddons = new List<Transform>();
	
	private List<Animator> _animators = new List<Animator>();
   
    void Start () 
    {        
		// iterate over the addons generically and parent them
		foreach (ParentedAddon pa in parentedAddons)
		{
			// Spawned at the joint's pose and then parented, so each addon keeps zero local offset
			// and follows the joint. A null addon or parentJoint throws.
			Transform addonInstance = (Transform)Instantiate(pa.addon,pa.parentJoint.position, pa.parentJoint.rotation);
			addonInstance.parent = pa.parentJoint;	
			
			Animator anim = addonInstance.GetComponent<Animator>();
			if(anim != null)
			{
				_animators.Add(anim);
			}
		}
		
		// these need to be spawned on the bones of the player for rendering purposes.
        foreach(Transform t in skinnedAddons)
        {            
            // Spawned at the character root, then handed to SkinnedMeshTools with this character
            // as the target.
            Transform tInstance = (Transform)Instantiate(t, transform.position, transform.rotation);
            
             SkinnedMeshTools.AddSkinnedMeshTo(tInstance.gameObject, transform, true);
        }
    }
	
	/// <summary>
	/// Returns the live list, so changes made by callers show up here.
	/// </summary>
	public List<Animator> animators
	{
		get {return _animators;}
	}
}
