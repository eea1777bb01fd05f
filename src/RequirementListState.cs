/// <summary>
/// RequirementListState
/// stores the current state of a RequirementList
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class RequirementListState : RequirementState
{
    /// <summary>
    /// This adds a completion flag to the cached requirement state, for use on lists.
    /// </summary>
    public bool m_finished;
}
