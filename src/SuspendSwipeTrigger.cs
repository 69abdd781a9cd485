/*
 * Suspends player swipe input on any trigger entry once the game has started.
 */
using UnityEngine;

public class SuspendSwipeTrigger : MonoBehaviour
{

	void OnTriggerEnter()
	{
		GameState gameState = Singlet<GameState>.Instance;
		if (gameState.gameStarted)
			gameState.playerMotor.swipeSuspended = true;
	}
}
