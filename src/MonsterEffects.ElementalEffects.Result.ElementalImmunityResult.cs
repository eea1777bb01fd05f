using UnityEngine;

/// <summary>
/// Applies a type of element immunity to the target.
/// </summary>
/// <remarks>
/// The immunity is applied to the ActorData of a target, and is removed again when the result is undone.
/// </remarks>
public class ElementalImmunityResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_immuneType;

	protected ElementalImmunityData m_immunityData;
	protected ActorData             m_targetActorData;

	public ElementalImmunityResult ()
	{
	}
	
	public override MonsterResult Clone()
	{
		ElementalImmunityResult clone = new ElementalImmunityResult();
		clone.m_immuneType = m_immuneType;
        if (m_ResultRequirements != null)
        {
            clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }
		return clone;
	}

	/// <summary>
	/// ELEMENT_NONE is rejected, so an unset immunity type never adds data to a target.
	/// </summary>
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null || m_immuneType == ElementType.ELEMENT_NONE)
		{
			return false;
		}
	
		if (!TestConditions(a_participant))
		{
			return false;
		}

		EffectEventData pData = a_participant.GetDataByType<EffectEventData>();
		if (pData != null)
		{
			GameObject pTarget = pData.GetTarget();
			if (pTarget)
			{
				m_targetActorData = pTarget.GetComponent<ActorData>();
				// A missing target or ActorData still returns true. In that case UndoResult finds
				// no stored data and removes nothing.
				if(m_targetActorData)
				{
					m_immunityData = new ElementalImmunityData(m_immuneType);
					// The same instance is kept so that UndoResult removes exactly this entry and
					// leaves other immunities of the same type in place.
					m_targetActorData.AddData(m_immunityData);
				}
			}
		}
		return true;
	}
	
	public override bool UndoResult()
	{
		if (m_targetActorData && m_immunityData != null)
		{
			m_targetActorData.RemoveData(m_immunityData);
		}
		return true;
	}
}
