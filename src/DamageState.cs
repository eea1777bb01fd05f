/// <summary>
/// Damage level of an object: not damaged, damaged or destroyed.
/// </summary>
public enum DamageState
{
	NOT_DAMAGED,
	DAMAGED,
	DESTROYED
}
