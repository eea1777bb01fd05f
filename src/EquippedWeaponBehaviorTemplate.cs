/*
 * Saved settings for EquippedWeaponBehavior: an optional override animator controller, a weapon
 * animation layer name, and the delay before the layer shifts back.
 */
using UnityEngine;

public class EquippedWeaponBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AnimatorOverrideController m_WeaponController = null;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sWeaponAnimLayerName = "WeaponLayer";

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fLayerShiftDelay = 0.2f;

	public override string BehaviorName()
	{
		return "EquippedWeaponBehavior";
	}
}
