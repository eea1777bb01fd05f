/// <summary>
/// Damage modifiers, one bit each, combined into a mask. DF_NONE takes bit 0 (value 1) rather than
/// 0, so an empty mask and DF_NONE are different values.
/// </summary>
[BitEnum]
public enum DamageFlag
{
	DF_NONE            = 1 << 0,
	DF_HEAVY           = 1 << 1,
	DF_COMBO           = 1 << 2,
	DF_GRABWEAPON      = 1 << 3,
	DF_KILLHUMAN       = 1 << 4,
	DF_IGNOREMONSTER   = 1 << 5,
	DF_VOLT            = 1 << 6,
	DF_LOSE            = 1 << 7,
	DF_UNBLOCKABLE     = 1 << 8,
	DF_KNOCKWALL       = 1 << 9,
	DF_KNOCKGROUND     = 1 << 10,
	DF_SELFDESTRUCT    = 1 << 11,
	DF_INSTANTKILL     = 1 << 12,
	DF_PERCENTAGE      = 1 << 13,
	DF_RIGHT           = 1 << 14,
	DF_IGNORERESIST    = 1 << 15,
	DF_NOCRIT          = 1 << 16,
	DF_DAMAGEOVERTIME  = 1 << 17,
	DF_NOSCORE         = 1 << 18
}
