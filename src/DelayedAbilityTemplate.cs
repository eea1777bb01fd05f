/*
 * Adds the cooldown delay and the events that end it early, both read by DelayedAbilityInstance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[System.Serializable]
public class DelayedAbilityTemplate : AbilityTemplate
{
	///
	/// PF_SAVE
	///
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fCooldownDelay = 2.0f;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<Events> m_CoolDownEvents = new List<Events>();
}
