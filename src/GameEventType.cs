/// <summary>
/// What a GameEvent does. Each name is also the name of the GameManager method that handles it.
/// </summary>
public enum GameEventType
{
	AddModule,
	AddObstacleModule,
	AddObstacle,
	AddPickupItem,
	AddProp,
	AddPowerUp,
	RemoveModule,
	RemoveObstacleModule,
	RemoveObstacle,
	RemovePickupItem,
	RemoveProp,
	RemovePowerUp
}
