/// <summary>
/// Sizes of a Facebook profile picture. The names are the "type" value of the picture address,
/// so they stay lower case.
/// </summary>
public enum FacebookProfileImageSize
{
	square,
	small,
	normal,
	large
}
