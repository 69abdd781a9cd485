/// <summary>
/// Kind of a UI item; set on the prefabs, no value is named in code.
/// </summary>
public enum UIItemType
{
}
