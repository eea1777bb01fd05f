using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives the effect's target a copy of each of m_DamageModifiers while the effect lasts: on the
/// damage it receives (its DamageBehavior's resolver) or on the damage it deals (its ActorData),
/// as m_applyType says. The copies are taken away when the effect ends unless m_ignoreUndo is set.
/// </summary>
[Serializable]
public class ApplyDamageModifierResult : MonsterResult
{
	public enum ApplyDamageType
	{
		ADT_DAMAGE_RECEIVED = 0,
		ADT_DAMAGE_DEALT
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_DamageModifiers = new SerializedList(typeof(DamageModifier));

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageType m_applyType = ApplyDamageType.ADT_DAMAGE_RECEIVED;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_ignoreUndo = false;

	protected List<DamageModifier> m_appliedModifiers = new List<DamageModifier>();
	protected DamageResolver m_resolver = null;
	protected ActorData m_actorData = null;

	public override MonsterResult Clone()
	{
		ApplyDamageModifierResult clone = new ApplyDamageModifierResult();
		// The modifier list is settings only and is shared; each run adds its own copies.
		clone.m_DamageModifiers = m_DamageModifiers;
		clone.m_applyType = m_applyType;
		clone.m_ignoreUndo = m_ignoreUndo;
		if (m_ResultRequirements != null)
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return clone;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null || !TestConditions(a_participant) || m_DamageModifiers == null)
		{
			return false;
		}

		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		if (data == null || !data.GetTarget())
		{
			return false;
		}
		GameObject target = data.GetTarget();

		if (m_applyType == ApplyDamageType.ADT_DAMAGE_DEALT)
		{
			m_actorData = target.GetComponentInChildren<ActorData>();
			if (!m_actorData)
			{
				return false;
			}
		}
		else
		{
			DamageBehavior damageBehavior = target.GetComponentInChildren<DamageBehavior>();
			if (!damageBehavior || damageBehavior.DamageResolver == null)
			{
				return false;
			}
			m_resolver = damageBehavior.DamageResolver;
		}

		foreach (DamageModifier modifier in m_DamageModifiers)
		{
			if (modifier == null)
			{
				continue;
			}
			DamageModifier copy = modifier.Clone();
			copy.Initialize();
			m_appliedModifiers.Add(copy);
			if (m_actorData)
			{
				m_actorData.AddDamageModifier(copy);
			}
			else
			{
				m_resolver.AddModifier(copy);
			}
		}
		return true;
	}

	public override bool UndoResult()
	{
		if (m_ignoreUndo)
		{
			return true;
		}
		foreach (DamageModifier modifier in m_appliedModifiers)
		{
			if (m_actorData)
			{
				m_actorData.RemoveDamageModifier(modifier);
			}
			else if (m_resolver != null)
			{
				m_resolver.RemoveModifier(modifier);
			}
		}
		m_appliedModifiers.Clear();
		return true;
	}
}
