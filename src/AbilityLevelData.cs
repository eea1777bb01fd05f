using UnityEngine;


/// <summary>
/// Values for one ability level; AbilityTemplate.GetLevelData maps level 1 to the first entry.
/// </summary>
[System.Serializable]
public class AbilityLevelData
{
	///
	/// PF_SAVE
	///
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fBaseCoolDownTime;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fCancelCoolDownTime;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fAttackRange;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fAttackMinRange;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fZoneReticleRadius;  //only applies to zone reticle

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fEarlyOutCoolDownTime = 1.0f;  // Fraction of the cool down time required to pass before we can use the ability.

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fLineTargetDistance = 6.0f; // Default LineTargetDistance

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fLineWidth = 1.5f; // Default residual width

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fConeDistance = 4.0f;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fConeAngle = 60.0f;

	/// <summary>
	/// Cone angle and the other defaults only apply to entries that are created fresh; saved values
	/// replace them.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_fPointAoeRadius = 20.0f;
}
