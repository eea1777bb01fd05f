/*
 * Objective that stays complete until the first combo chain ends. The tracker relays that moment
 * from the scoring controller's combo-expiry event.
 */
using UnityEngine;

public class SingleChainObjective : BaseObjective {


    private bool m_hasChainEnded = false;

    #region BaseObjective Functions

    public override bool IsComplete() {
        return !m_hasChainEnded;
    }

    public override bool IsFailed() {
        return m_hasChainEnded;
    }

    public override ObjectiveUpdateData GetObjectiveData() {
        ObjectiveUpdateData data = new ObjectiveUpdateData();
        data.SetCurrentValue(IsComplete() ? 1 : 0);
        data.SetGoalValue(1);
        data.SetShouldCreateUI(false);

        return data;
    }

    /// <summary>
    /// The flag is never reset, so the failure is permanent. The update is sent only when an event
    /// manager is present.
    /// </summary>
    public override void OnChainEnd() {
        m_hasChainEnded = true;
        if (m_dataCacheBehavior != null && m_dataCacheBehavior.EventMgr != null) {
            EventParticipant participant = new EventParticipant();
            participant.AddData(GetObjectiveData());
            m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, participant);
        }
    }
    #endregion
}
