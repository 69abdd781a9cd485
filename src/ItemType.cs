/// <summary>
/// Kind of a world item or power-up. The power-up names are also the UpgradeName values of the
/// Upgrades table and the prefs keys of the power-up inventory counts.
/// </summary>
public enum ItemType
{
	Obstacle,
	Prop,
	PowerUp,
	Leap,
	Flythrough,
	Magnet,
	Multiplier,
	Shield,
	Speed,
	Stomp
}
