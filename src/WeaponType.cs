/// <summary>
/// The weapon a WeaponTrigger carries, as flags: a BreakableObstacle lists in weaponTypes every
/// weapon that breaks it. None is the disarmed trigger.
/// </summary>
[System.Flags]
public enum WeaponType
{
	None = 0,
	Feet = 1,
	Flyer = 2,
	Shield = 4,
	Star = 8
}
