/// <summary>
/// Which point path of a lane: the generic item path or the prop path.
/// </summary>
public enum PathType
{
	Generic,
	Prop
}
