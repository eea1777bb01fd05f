/// <summary>
/// Targeting shape or selection mode, with TS_SINGLE_UNIT at 0 and TS_NONE last.
/// </summary>
public enum TargetType
{
	TS_SINGLE_UNIT = 0,
	TS_ZONE,
	TS_LINE,
	TS_CONE,
	TS_DASH,
	TS_ARC,
	TS_RADIAL,
	TS_TILE,
	TS_MONSTER,
	TS_NONE
}
