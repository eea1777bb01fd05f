/// <summary>
/// Bit mask of target kinds, one bit each, so kinds combine with |.
/// </summary>
[BitEnum]
public enum ValidTargetType
{
	VT_NONE		 = 0,
	VT_MONSTER   = 1 << 0,
	VT_HUMAN     = 1 << 1,
	VT_TOWER     = 1 << 2,
	VT_FODDER    = 1 << 3,
	VT_MINION    = 1 << 4,
	VT_GOLIATH	 = 1 << 5,
	VT_SOLDIER	 = 1 << 6,
	VT_ARMORED	 = 1 << 7,
	VT_FLYING	 = 1 << 8,
}
