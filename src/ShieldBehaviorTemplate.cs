/*
 * Saved shield settings that extend the weapon settings. They include HP for the break-percentage
 * math, indestructibility, projectile reflection and block angle, plus visual prefabs with break
 * percentages, an attach node name, the animator parameter that shuts visuals off, and the impact
 * effect's prefab, lifetime and parenting.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShieldBehaviorTemplate : WeaponBehaviorTemplate
{
	/// <summary>
	/// Used only as the denominator for visual break percentages; starting health comes from
	/// m_fWeaponHealth instead.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fShieldHP = 0;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bIndestructible = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bReflectProjectiles = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_ImpactVisual = null;

	/// <summary>
	/// Passed to the directional damage modifier as its blocking angle.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fShieldBlockAngle = 45f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ShieldVisualData> m_ShieldVisuals = new List<ShieldVisualData>();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_visualAttachNode = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_animatorConsumeParameter = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fImpactVisualLifetime = 1f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAttachImpactToParent = true;
	
	public override string BehaviorName()
	{
		return "ShieldBehavior";
	}
}
