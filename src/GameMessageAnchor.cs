/// <summary>
/// Where a game message is created and what it follows afterwards.
/// </summary>
public enum GameMessageAnchor
{
	World,
	Screen,
	Object,
	CurrentPoint
}
