/// <summary>
/// Serializable records: a named state with ability info and default flag, and an
/// event-to-target-state transition.
/// </summary>
[System.Serializable]
public class AbilityState
{
    public string m_stateName = string.Empty;
    public AbilityInfo m_stateAbilityInfo = null;
    public bool m_bDefaultState = false;
}

[System.Serializable]
public class AbilityStateEvent
{
    public Events m_transitionEvent;
    public string m_targetState = string.Empty;
}
