/*
 * Objective driven by elapsed play time against m_timeLimit. It can be set to fail, complete or
 * force a win when the limit is reached. OnTimeUpdate reports the state once the limit has passed.
 */
using UnityEngine;

public class RushAttackObjective : BaseObjective {
    public int m_timeLimit;
    public bool m_failOnTimeLimit;
    public bool m_completeOnTimeLimit;
    public bool m_forceWinOnTimeLimit;
    public int m_timeToFadeToWhite;
    private bool m_failedEventSent;
    public float m_failTimeDelay = 10f;

    #region BaseObjective Functions
    /// <summary>
    /// Time is over once elapsed time reaches the limit. Example with a limit of 60 and
    /// fail-on-limit set: at 30 it is complete; at 60 it is not, and IsFailed turns true. With
    /// complete-on-limit set, it is complete only from 60 onward.
    /// </summary>
    public override bool IsComplete() {
        bool timeOver = m_timeLimit <= MonsterClient.Instance.MonsterActorView.GetElapsedTime();
        if (m_completeOnTimeLimit) {
            return timeOver;
        }
        return !m_failOnTimeLimit || !timeOver;
    }

    public override bool IsFailed() {
        return m_failOnTimeLimit && m_timeLimit <= MonsterClient.Instance.MonsterActorView.GetElapsedTime();
    }

    public override ObjectiveUpdateData GetObjectiveData() {
        ObjectiveUpdateData data = new ObjectiveUpdateData();
        data.SetCurrentValue(IsComplete() ? 1 : 0);
        data.SetGoalValue(1);
        data.SetShouldCreateUI(false);
        data.SetIsFailed(IsFailed());
        data.SetForceWin(m_forceWinOnTimeLimit && m_timeLimit <= MonsterClient.Instance.MonsterActorView.GetElapsedTime());
        data.SetTimeToFadeToWhite(m_timeToFadeToWhite);
        return data;
    }
    
    public override void OnTimeUpdate() {
        // The flag is set before notifying, so this update is sent only once even though the time
        // tick keeps arriving.
        if (MonsterClient.Instance.MonsterActorView != null && MonsterClient.Instance.MonsterActorView.GetElapsedTime() >= m_timeLimit && m_dataCacheBehavior != null && m_dataCacheBehavior.EventMgr != null && !m_failedEventSent) {
            EventParticipant participant = new EventParticipant();
            participant.AddData(GetObjectiveData());
            m_failedEventSent = true;
            m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, participant);
        }
    }
    #endregion

    #region Specific Getters
    public bool IsFailOnTimeLimit() {
        return m_failOnTimeLimit;
    }

    public int GetTimeLimit() {
        return m_timeLimit;
    }
    #endregion
}
