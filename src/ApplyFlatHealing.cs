using System;

/// <summary>
/// Heals a fixed amount of health.
/// </summary>
[Serializable]
public class ApplyFlatHealing : ApplyHealingBase
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fHealingAmount;

	protected override float GetHealingAmount(ActorData a_target)
	{
		return m_fHealingAmount;
	}
}
