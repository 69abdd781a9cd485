/// <summary>
/// How ScreenPlacement reads its offset. 0, the default, is a pixel offset (ScreenPlacement.Align
/// takes it in its else branch; no name is used for it); Percent is a fraction of the screen.
/// </summary>
public enum ScreenPlacementType
{
	Percent = 1
}
