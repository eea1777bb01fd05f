/*
 * Serialized settings for area effects. Each AreaEffects entry describes how the area's radius
 * grows or cycles, which collision layer it may use, an optional visual prefab and how it behaves
 * on pulse or stun, which actors it targets, and which MonsterEffect lists it carries.
 * ApplyAreaEffectsBehaviorTemplate holds a list of these entries and returns the fixed behavior
 * name it stands for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AreaEffects
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTipAttribute("When any target leaves range of the AOE, the effect is automatically removed")]
    public bool m_bRemoveEffectOnExitAOE = true;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_radius = 10.0f;
    
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_maxRadius = 10.0f;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTipAttribute("If set, when radius reaches max, it will reduce down to minimum radius and start to grow again")]
    public bool m_bCycleRadius = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTipAttribute("Before cycling, the AOE will pause this amount of time")]
    public float m_fCyclePauseTime = 0.0f;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_radiusGrowthTime = 0.0f;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_overrideCollisionLayer = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_overridingLayer = 0;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	[ToolTip("When a valid object enters the AOE, this visual effect will be applied to the owner ")]
	public GameObject m_effectPrefab = null;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTip("If set, will always apply the AOE to the owner")]
    public bool m_bAlwaysApplyEffectPrefab = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTip("If set, when the AOE pulses, the visual effect will be reset")]
    public bool m_bResetEffectPrefabOnPulse = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTip("If set, when stunned, the AOE will be disabled.  When the stun wears off, the AOE will be reenabled")]
    public bool m_bDisableOnStun = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [ToolTip("If set, when created, a rigid body component will be added to the collision object")]
    public bool m_bAddRigidBody = false;

    [ToolTip("If set, this area effect will ignore the OwnerOverride set on the ApplyAreaEffectsBehavior managing it")]
    public bool m_bIgnoreOwnerOverride = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_targetActors = new List<ActorType>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public RequirementList m_targetActorRequirement = new RequirementList();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<MonsterEffect> m_applyEffects = new List<MonsterEffect>();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<MonsterEffect> m_activeEffects = new List<MonsterEffect>();

    /// <summary>
    /// An entry counts as valid only when it has at least one effect to apply. Radius, targets and
    /// prefab are not checked.
    /// </summary>
    public bool IsValid
    {
        get {return (m_applyEffects.Count > 0);}
    }

	public AreaEffects()
	{

	}

	/// <summary>
	/// Only the fields assigned below are copied. Cycle settings, pause time, the always-apply,
	/// reset-on-pulse, disable-on-stun and owner-override flags, the target requirement and
	/// m_activeEffects keep their declared defaults. Each list is copied into a new list, so adding
	/// or removing entries in the copy leaves the source unchanged. The MonsterEffect and ActorType
	/// items themselves are the same objects in both lists.
	/// </summary>
	public AreaEffects(AreaEffects a_orig)
	{
        m_bRemoveEffectOnExitAOE = a_orig.m_bRemoveEffectOnExitAOE;
		m_radius = a_orig.m_radius;
        m_maxRadius = a_orig.m_maxRadius;
        m_radiusGrowthTime = a_orig.m_radiusGrowthTime;
        m_overrideCollisionLayer = a_orig.m_overrideCollisionLayer;
        m_overridingLayer = a_orig.m_overridingLayer;

        // A null list on the source leaves this copy with its empty default list rather than null.
        if (a_orig.m_targetActors != null)
            m_targetActors = new List<ActorType>(a_orig.m_targetActors);
        
        if (a_orig.m_applyEffects != null)
            m_applyEffects = new List<MonsterEffect>(a_orig.m_applyEffects);

        m_effectPrefab = a_orig.m_effectPrefab;

        m_bAddRigidBody = a_orig.m_bAddRigidBody;
	}
}

[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
[AddComponentMenu("Game/Behaviors/ApplyAreaEffectsBehaviorTemplate")]
public class ApplyAreaEffectsBehaviorTemplate : BehaviorTemplate
{
    /// <summary>
    /// Each entry is an independent area effect. An empty list is allowed.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<AreaEffects> m_areaEffects = new List<AreaEffects>();

    public ApplyAreaEffectsBehaviorTemplate()
    {
        
    }

    /// <summary>
    /// The template is linked to its behavior by this string, so it must keep naming the behavior
    /// this template configures.
    /// </summary>
    public override string BehaviorName()
    {
        return "ApplyAreaEffectsBehavior";
    }
}
