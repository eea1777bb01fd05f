using System;
using UnityEngine;

/// <summary>
/// Put on a turret building beside an element: the turret malfunctions (is stunned, its abilities
/// cancelled) for as long as the effect lasts, and works again when the effect ends.
/// </summary>
[Serializable]
public class MalfunctionResult : MonsterResult
{
	protected DataCacheBehavior m_targetCache = null;
	protected GameObject m_owner = null;

	public MalfunctionResult()
	{
	}

	public override MonsterResult Clone()
	{
		MalfunctionResult clone = new MalfunctionResult();
		if (m_ResultRequirements != null)
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return clone;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		EffectEventData data = GetEventData(a_participant);
		if (data == null || !data.GetTarget())
		{
			return false;
		}

		DataCacheBehavior targetCache = data.GetTarget().GetComponentInChildren<DataCacheBehavior>();
		if (!targetCache || !targetCache.ActorData)
		{
			return false;
		}
		if (targetCache.ActorData.IsDead)
		{
			return true;
		}

		// Keyed by the owner, as UndoResult removes it with the same owner.
		m_targetCache = targetCache;
		m_owner = data.GetOwner();
		m_targetCache.ActorData.AddStun(m_owner);
		if (m_targetCache.AbilityBehavior)
		{
			m_targetCache.AbilityBehavior.ClearActiveAbility(true);
			m_targetCache.AbilityBehavior.ClearPassiveAbilities(true, false);
			m_targetCache.AbilityBehavior.ForceEnd();
		}
		return true;
	}

	public override bool UndoResult()
	{
		if (m_targetCache != null && m_targetCache.ActorData != null)
		{
			m_targetCache.ActorData.RemoveStun(m_owner);
		}
		m_targetCache = null;
		return true;
	}
}
