/*
 * Objective that counts as complete until the level is won. From then on it is complete only if
 * the score total reached the sector's three-star minimum. It subscribes to the
 * all-objectives-complete event in Initialize, which the tracker calls once all objects are ready.
 * It unsubscribes in OnDestroy, which the tracker calls when removed from the world.
 */
using UnityEngine;

public class ThreeStarsObjective : BaseObjective
    {
    private bool m_hasThreeStars = true;

    #region BaseObjective Functions

    public override bool IsComplete()
        {
        return m_hasThreeStars;
        }

    public override void Initialize()
        {
        if(MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.ClientEventManager != null)
            {
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, OnObjectivesCompleted);
            }
        }

    public override void OnDestroy()
        {
        if(MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.ClientEventManager != null)
            {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, OnObjectivesCompleted);
            }
        }

    public void OnObjectivesCompleted(EventParticipant a_participant, Events a_event)
        {
        // Runs when the tracker announces the win, so the score is judged at that moment.
        m_hasThreeStars = MonsterClient.Instance.ScoringController.ScoreTotal >= MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_scoringData.m_threeStarMinimumScore;
        }

    public override bool IsFailed()
        {
        return false;
        }

    public override ObjectiveUpdateData GetObjectiveData()
        {
        ObjectiveUpdateData data = new ObjectiveUpdateData();
        data.SetCurrentValue(IsComplete() ? 1 : 0);
        data.SetGoalValue(1);
        data.SetShouldCreateUI(false);

        return data;
        }
    #endregion
    }
