/*
 * Refreshes the target's element only when one is active and its type matches m_elementType. A
 * target without a DataCacheBehavior or ElementBehavior makes RunResult return false. An inactive
 * or different element still returns true and changes nothing.
 */
using UnityEngine;

/// <summary>
/// Refreshes the duration on an element of the specified type, if it is already active.
/// </summary>
[System.Serializable]
public class RefreshElementResult : MonsterResult
{
	/// <summary>
	/// Element type to match. It is saved, and Clone copies it along with a copy of the
	/// requirements.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;

	public RefreshElementResult ()
	{
	}
	
	public override MonsterResult Clone()
	{
		RefreshElementResult clone = new RefreshElementResult();
		clone.m_elementType = m_elementType;
        if (m_ResultRequirements != null)
        {
            clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }
		return clone;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}
	
		if (!TestConditions(a_participant))
		{
			return false;
		}

		EffectEventData pData = a_participant.GetDataByType<EffectEventData>();
		if (pData == null)
			return false;

		GameObject pTarget = pData.GetTarget();
		if (pTarget == null)
			return false;
					
		DataCacheBehavior pCache = pTarget.GetComponent<DataCacheBehavior>();
		if (!pCache || !pCache.ElementBehavior)
			return false;
		
		if (pCache.ElementBehavior.Element != null &&  pCache.ElementBehavior.IsActive && pCache.ElementBehavior.Element.ElementType == m_elementType)
		{
			pCache.ElementBehavior.RefreshElement();
		}
		
		return true;
	}
}
