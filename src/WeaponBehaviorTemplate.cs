/*
 * Saved base weapon settings: starting health, default 20, and the owner damage multiplier,
 * default 2.
 */
using UnityEngine;

public class WeaponBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fWeaponHealth = 20;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fWeaponStrengthBonusMultiplier = 2.0f;

	public override string BehaviorName()
	{
		return "WeaponBehavior";
	}
}
