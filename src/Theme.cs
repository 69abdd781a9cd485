/*
 * A serializable set of per-theme settings: music, lightning, wind and tunnel permissions, falling
 * effect counts, allowed props, sky index, fog density and prop spacing. It holds data only and
 * has no behavior.
 */
using UnityEngine;

[System.Serializable]
public class Theme
{
	public string 				themeName;
	public MusicClipInfo[]		music;
	public MusicClipInfo		ambient;
	
	public bool 				lightningEnabled;
	public Vector2				frequencyMinMax;
	public bool					strikeObjects;
	
	public bool					windAllowed;
	public bool					tunnelAllowed;
	
	public int					fallingStarCount;
	public int					fallingStingerCount;
	
	public Transform[]			allowedProps;
	public WorldItem[]			allowedPropItems;
	
	public int					skyIndex = -1;
	public float 				fogDensity = 0.03f;
	
	public int					propEveryNthModuleMin = 1;	//1 = every 1 module
	public int					propEveryNthModuleMax = 2;	//2+ = randomized
}
