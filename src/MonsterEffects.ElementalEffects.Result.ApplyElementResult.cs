using UnityEngine;

/// <summary>
/// This effect applies an element effect to whatever is causing this result to run, by spreading
/// the owner's element to the target.
/// </summary>
public class ApplyElementResult : MonsterResult
{
	public ApplyElementResult ()
	{
	}

	public override MonsterResult Clone()
    {
        ApplyElementResult clone = new ApplyElementResult();
        if (m_ResultRequirements != null)
        {
            clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }
        return clone;
    }

	/// <summary>
	/// Spreading is delegated to the owner's ElementBehavior. The owner must carry that component,
	/// or nothing spreads and false is returned.
	/// </summary>
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
			return false;
	
		if (!TestConditions(a_participant))
			return false;

        EffectEventData pData = a_participant.GetDataByType<EffectEventData>();
        if (pData == null)
            return false;

        GameObject pOwner = pData.GetOwner();
        GameObject pTarget = pData.GetTarget();
        // Both owner and target must exist, because the spread goes from one to the other.
        if (pOwner == null || pTarget == null)
            return false;

        ElementBehavior pBehavior = pOwner.GetComponent<ElementBehavior>();
        if (!pBehavior)
            return false;

        pBehavior.SpreadToTarget(pTarget);

		return true;
	}
}
