/*
 * Any trigger entry here breaks the linked security doors' console.
 */
using UnityEngine;

public class MuseumSecurityDoorConsole : MonoBehaviour {
	public MuseumSecurityDoors securityDoors;

	private void OnTriggerEnter(){
		securityDoors.BreakConsole();
	}
}
