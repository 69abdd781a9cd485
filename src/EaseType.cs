/// <summary>
/// Easing curves of Utils.Ease; None means no easing (Utils.Ease treats it as linear).
/// </summary>
public enum EaseType
{
	None,
	Linear,
	In,
	Out,
	InOut,
	OutInQuad,
	OutInCubic,
	OutInQuart,
	OutInQuint,
	OutInHex,
	OutInHept,
	OutInOcto,
	Peak
}
