/// <summary>
/// Damage reaction kinds with explicit values 0 to 8, death first.
/// </summary>
public enum DamageActionTypes
{
	DAT_DEATH = 0,
	DAT_DAMAGE = 1,
	DAT_HIT_NORMAL = 2,
	DAT_HIT_LARGE = 3,
	DAT_LOSE = 4,
	DAT_KNOCKWALL = 5,
	DAT_KNOCKGROUND = 6,
	DAT_DEATHCONSTANT = 7,
	DAT_SELF_DESTRUCT = 8
}
