using System;

/// <summary>
/// Heals a percentage of the target's maximum health: 25 on a 400 HP target heals 100.
/// </summary>
[Serializable]
public class ApplyScaledHealing : ApplyHealingBase
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fHealingPercent;

	protected override float GetHealingAmount(ActorData a_target)
	{
		return a_target.MaxHealth * (m_fHealingPercent / 100.0f);
	}
}
