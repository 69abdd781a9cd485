/*
 * When enabled during a running game, adds a module number, modulesLoaded plus offset, to the
 * skipModules list of each manager whose flag is set. The managers are looked up by tag or by type
 * on every enable.
 */
using UnityEngine;

public class SkipPopulatingModule : MonoBehaviour {
	public int offset;
	public bool skipObstacles;
	public bool skipPickupItems;
	public bool skipProps;
	public bool skipPowerups;
	public bool skipPropLayout;
	public bool skipRareItems;
	
	void OnEnable () {
		
		// Enabling before the game has started records nothing.
		if (!Singlet<GameState>.Instance.gameStarted)
        {
            return;
        }

        // For example, modulesLoaded 12 with offset -1 records 11. PropManager compares this
        // against modulesLoaded minus the remaining queue length.
        int modulesLoaded = Singlet<LevelBuilder>.Instance.modulesLoaded;

		if(skipObstacles)
		{
            GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>().skipModules.Add(modulesLoaded + offset);
		}
		if(skipPickupItems)
		{
            GameObject.FindGameObjectWithTag("PickupItemManager").GetComponent<PickupItemManager>().skipModules.Add(modulesLoaded + offset);
		}
		if(skipProps)
		{
            GameObject.FindGameObjectWithTag("PropManager").GetComponent<PropManager>().skipModules.Add(modulesLoaded + offset);
		}
		if(skipPowerups)
		{
            GameObject.FindGameObjectWithTag("PowerUpManager").GetComponent<PowerUpManager>().skipModules.Add(modulesLoaded + offset);
		}
		if(skipPropLayout)
		{
			FindObjectOfType<PropLayoutManager>().skipModules.Add(modulesLoaded + offset);
		}
		if (skipRareItems)
		{
			FindObjectOfType<RareItemManager>().skipModules.Add(modulesLoaded + offset);
		}
		
	}
}
