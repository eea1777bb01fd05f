/*
 * Adds to AbilityTemplate the events that feed charge, the charge cap and the damage-to-charge
 * factor read by DamageChargedAbilityInstance.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class DamageChargedAbilityTemplate : AbilityTemplate
{
	///
	/// PF_SAVE
	///
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<Events> m_chargeEvents = new List<Events>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_MaxCharge = 500.0f;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_DamageToChargeRatio = 0.25f;
}
