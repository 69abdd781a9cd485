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
	RemovePowerUp,
	IncreaseObstacleToRoadRatio, IncreaseCharacterSpeed, IncreaseModuleObstacleCount, IncreaseLaneObstacleCount,
	IncreaseTotalModules, AddPropLayout, RemovePropLayout, SetObstacleToRoadRatio, SetCharacterSpeed,
	SetModuleObstacleCount, SetLaneObstacleCount, SetTotalModules, SetScatterStars, SetScatterDensity,
	SetCollectorAllowedRotation, SetFlyerAllowedRotation, SetParticleEmissionRate, ToggleCharacterState,
	SetModulesOnScreen, SetRareItemManagerActive, DeactivateTutorial, SetPowerUpMinDistance, SetModuleOffsetFrequency
}
