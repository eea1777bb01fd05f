/*
 * Kills an event's target immediately on behalf of its owner. It passes on whether the kill counts
 * for score and whether the target is eviscerated. Owner and target must both be present;
 * otherwise false is returned.
 */
using UnityEngine;

public class DestroyTargetResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEviscerateTarget = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bCountForScore = true;

    public DestroyTargetResult() : base()
    {
    }

    public override MonsterResult Clone()
    {
        DestroyTargetResult result = new DestroyTargetResult();

        result.m_bEviscerateTarget = m_bEviscerateTarget;
        result.m_bCountForScore = m_bCountForScore;

        if (m_ResultRequirements != null)
        {
            result.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }

        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (a_participant == null)
            return false;

        if (TestConditions(a_participant) == false)
            return false;

        EffectEventData data = a_participant.GetDataByType<EffectEventData>();

        if (data == null)
            return false;

        GameObject ownerObject = data.GetOwner();
        GameObject targetObject = data.GetTarget();

        if (ownerObject == null || targetObject == null)
            return false;

        // With the default field values, the kill counts for score and there is no evisceration.
        MonsterClientUtility.KillObject(ownerObject, targetObject, m_bCountForScore, m_bEviscerateTarget);
        return true;
    }
}
