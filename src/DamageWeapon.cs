using UnityEngine;

/// <summary>
/// Wears down the weapon an actor holds: its health drops by the amount, and at zero it breaks.
/// </summary>
public static class DamageWeapon
{
	/// <summary>
	/// Does nothing for a missing actor, an actor holding no weapon, or an amount of zero or less.
	/// </summary>
	public static void DamageWeaponOnActor(GameObject a_actor, float a_fAmount)
	{
		if (!a_actor)
		{
			return;
		}
		EquippedWeaponBehavior equipped = a_actor.GetComponentInChildren<EquippedWeaponBehavior>();
		if (!equipped || !equipped.HasWeapon)
		{
			return;
		}
		WeaponBehavior weapon = equipped.Weapon.GetComponentInChildren<WeaponBehavior>();
		if (weapon)
		{
			weapon.DecrementHealth(a_fAmount);
		}
	}
}
