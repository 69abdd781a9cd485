/// <summary>
/// Kind of a pickup item; set on the prefabs, no value is named in code.
/// </summary>
public enum PickupItemType
{
}
