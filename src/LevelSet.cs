/// <summary>
/// The module sets a world item may appear on, as flags. WorldItemManager.GetLevelSet turns a
/// module set number n into (LevelSet)(n + 1); no set is named in code.
/// </summary>
[System.Flags]
public enum LevelSet
{
}
