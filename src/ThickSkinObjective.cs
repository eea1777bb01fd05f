using UnityEngine;

/// <summary>
/// Objective that stays complete as long as the monster's health never drops below m_minHealth. It
/// never reports failure, only a current value of 0.
/// </summary>
public class ThickSkinObjective : BaseObjective {
    public float m_minHealth;
    private bool m_healthDroppedBelowMin = false;

    #region BaseObjective Functions

    public override bool IsComplete() {
        return !m_healthDroppedBelowMin;
    }

    public override bool IsFailed() {
        return false;
    }

    public override ObjectiveUpdateData GetObjectiveData() {
        ObjectiveUpdateData data = new ObjectiveUpdateData();
        data.SetCurrentValue(IsComplete() ? 1 : 0);
        data.SetGoalValue(1);
        data.SetShouldCreateUI(false);

        return data;
    }

    /// <summary>
    /// Compared directly against the reported health value. Every report below the minimum sends
    /// another update, and the flag is never cleared.
    /// </summary>
    public override void OnMonsterHealthUpdate(GameObject monster, float newHealthPerc) {
        if (newHealthPerc < m_minHealth) {
            m_healthDroppedBelowMin = true;
            if (m_dataCacheBehavior != null && m_dataCacheBehavior.EventMgr != null) {
                EventParticipant participant = new EventParticipant();
                participant.AddData(GetObjectiveData());
                m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, participant);
            }
        }
    }
    #endregion
}
