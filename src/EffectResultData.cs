using UnityEngine;

/// <summary>
/// Container of information for effect action result.
/// Contains: attacker, victim, action result's event.
/// </summary>
public class EffectResultData : EventData
{
    /// <summary>
    /// Null until set. The sender fills both attacker and victim.
    /// </summary>
    GameObject m_pOriginator;       //attacker
    GameObject m_pTarget;           //victim
    /// <summary>
    /// Holds default(Events) until SetEvent is called. Every setter overwrites its field without
    /// checks.
    /// </summary>
    Events m_eEvent;                //action result event

    /// <summary>
    /// Default constructor
    /// </summary>
    public EffectResultData()
    {
    }

    public GameObject GetOriginator()
    {
        return m_pOriginator;
    }

    public GameObject GetTarget()
    {
        return m_pTarget;
    }

    public Events GetEvent()
    {
        return m_eEvent;
    }

    public void SetOriginator(GameObject a_pOriginator)
    {
        m_pOriginator = a_pOriginator;
    }

    public void SetTarget(GameObject a_pTarget)
    {
        m_pTarget = a_pTarget;
    }

    public void SetEvent(Events a_eEvent)
    {
        m_eEvent = a_eEvent;
    }
}
