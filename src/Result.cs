using System;

/// <summary>
/// Result
///
/// This structure represents a simple result.  Use this as a base class
/// for more interesting results.
///
/// Use GetPriority() to determine how this result stacks up against its peers.
///
/// Priority: P0
/// </summary>
[global::System.Serializable]
public class Result
{
    public int m_priority = 0;      // relative priority

    /// <summary>
    /// m_ResultRequirements
    ///
    /// Set of requirements that this result must support before being provided to the user.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public RequirementList m_ResultRequirements = new RequirementList();

    /// <summary>
    /// AddToResultList
    /// Used when figuring out which is the highest priority result.
    ///
    /// By default the result adds itself to the result list when its conditions pass.
    ///
    /// 
    /// Also - this is where test conditions gets called so that we can handle EAND/OR operators
    /// with our requirements.
    /// </summary>
    /// <see cref="Result.TestConditions"/>
    /// <param name="a_participant">parcipant</param>
    /// <param name="a_list">list</param>
    public virtual void AddToResultList(EventParticipant a_participant, ResultList a_list)
    {
        // The result is added only when its own conditions pass. Which of the added candidates
        // wins is decided later by their priority, not by the order in which they were added.
        if (TestConditions(a_participant))
        {
            a_list.AddResult(this);
        }
    }

    /// <summary>
    /// IsBlocking - only used for special cases where the requirent needs to put the flow control of the EventSet
    /// onto the stack so that it can resume at a later point.
    /// </summary>
    /// <returns></returns>
    public virtual bool IsBlocking()
    {
        return false;
    }

    /// <summary>
    /// RunResult - used by EventSet to run the result
    /// </summary>
    /// <param name="a_participant"></param>
    /// <returns></returns>
    public virtual bool RunResult(EventParticipant a_participant)
    {
        return true;
    }

    /// <summary>
    /// TestConditions - tests m_ResultRequirements against the participant.
    /// </summary>
    public virtual bool TestConditions(EventParticipant a_participant)
    {
        // A result with no requirement list, for example one deserialized without it, is treated
        // as always passing.
        if (m_ResultRequirements == null)
        {
            return true;
        }

        // This uses the list's own evaluation with AND/OR and NOT, so an empty list passes here
        // too.
        return m_ResultRequirements.TestRequirement(a_participant);
    }

    /// <summary>
    /// This returns m_priority as set. Derived results can override it to compute their rank
    /// against other results.
    /// </summary>
    public virtual int GetPriority()
    {
        return m_priority;
    }
}
