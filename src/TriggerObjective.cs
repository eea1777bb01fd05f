/*
 * Objective completed when something calls SetIsTriggered, such as TriggerObjectiveBehavior when a
 * monster enters its trigger. It never fails.
 */
using UnityEngine;

public class TriggerObjective : BaseObjective
{
    private bool m_isTriggered = false;

    #region BaseObjective Functions

    public override bool IsComplete()
    {
        return m_isTriggered;
    }

    public override bool IsFailed()
    {
        return false;
    }

    /// <summary>
    /// Notifies on every call, even when the value does not change, so the tracker re-checks
    /// completion each time.
    /// </summary>
    public void SetIsTriggered(bool a_isTriggered)
    {
        m_isTriggered = a_isTriggered;
        if (m_dataCacheBehavior != null && m_dataCacheBehavior.EventMgr != null)
        {
            EventParticipant participant = new EventParticipant();
            participant.AddData(GetObjectiveData());
            m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, participant);
        }
    }

    public override ObjectiveUpdateData GetObjectiveData()
    {
        ObjectiveUpdateData data = new ObjectiveUpdateData();
        data.SetCurrentValue(IsComplete() ? 1 : 0);
        data.SetGoalValue(1);
        data.SetShouldCreateUI(false);
        data.SetIsFailed(IsFailed());

        return data;
    }
    #endregion
}
