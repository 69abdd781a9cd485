/// <summary>
/// How a path point filters the items placed on it by its item list: no filter, only the listed
/// items, or all but them.
/// </summary>
public enum ItemMask
{
	None,
	Include,
	Exclude
}
