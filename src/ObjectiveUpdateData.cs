/*
 * Event payload describing an objective's progress: its current and goal counts, failure and
 * forced-win flags, a linked objective ID, an associated game object, a fade time, and whether UI
 * should be created. Each field is written through its setter and read back through a matching
 * getter, with no validation. Completion is not stored but worked out from the two counts.
 */
using UnityEngine;

public class ObjectiveUpdateData : EventData
{
    int m_currValue;
    int m_goalValue;
    int m_timeToFadeToWhite;
    ObjectiveID m_objectiveID;
    GameObject m_objectiveGameObject;
    bool m_isFailed = false;
    bool m_forceWin;
    ObjectiveID m_linkedObjectiveID;
    /// <summary>
    /// Defaults to true, so UI creation stays on unless a sender calls SetShouldCreateUI(false);
    /// the failure flag above defaults to false.
    /// </summary>
    bool m_shouldCreateUI = true;

    public ObjectiveUpdateData()
        : base()
    {
    }

    public int GetCurrentValue()
    {
        return m_currValue;
    }

    public int GetGoalValue()
    {
        return m_goalValue;
    }

    public ObjectiveID GetObjectiveID()
    {
        return m_objectiveID;
    }

    public ObjectiveID GetLinkedObjectiveID()
    {
        return m_linkedObjectiveID;
    }

    public GameObject GetObjectiveGameObject()
    {
        return m_objectiveGameObject;
    }

    public bool IsFailed()
    {
        return m_isFailed;
    }

    public bool ShouldCreateUI()
    {
        return m_shouldCreateUI;
    }

    public bool IsForceWin()
    {
        return m_forceWin;
    }

    /// <summary>
    /// Completion is exact equality, not reaching or passing the goal: current 6 against goal 5
    /// gives false, and a fresh instance with neither count set gives 0 == 0, so true. The failure
    /// and forced-win flags are not consulted here.
    /// </summary>
    public bool IsComplete()
    {
        return GetCurrentValue() == GetGoalValue();
    }

    public int GetTimeToFadeToWhite()
    {
        return m_timeToFadeToWhite;
    }

    public void SetCurrentValue(int a_currValue)
    {
        m_currValue = a_currValue;
    }

    public void SetGoalValue(int a_goalValue)
    {
        m_goalValue = a_goalValue;
    }

    public void SetObjectiveID(ObjectiveID a_objectiveID)
    {
        m_objectiveID = a_objectiveID;
    }

    public void SetLinkedObjectiveID(ObjectiveID a_objectiveID)
    {
        m_linkedObjectiveID = a_objectiveID;
    }

    public void SetObjectiveGameObject(GameObject a_objectiveGameObject)
    {
        m_objectiveGameObject = a_objectiveGameObject;
    }

    public void SetIsFailed(bool a_isFailed)
    {
        m_isFailed = a_isFailed;
    }

    public void SetShouldCreateUI(bool a_shouldCreate)
    {
        m_shouldCreateUI = a_shouldCreate;
    }

    public void SetForceWin(bool a_forceWin)
    {
        m_forceWin = a_forceWin;
    }

    public void SetTimeToFadeToWhite(int a_time)
    {
        m_timeToFadeToWhite = a_time;
    }
}
