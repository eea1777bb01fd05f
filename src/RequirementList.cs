using System;
using System.Collections.Generic;

/// <summary>
/// Derivative of Requirement
///
/// Use this class when you need a compound event.
///
/// Priority: P0
/// </summary>
[global::System.Serializable]
[PropertyFlags(PropertyFlags.PF_INTERNAL | PropertyFlags.PF_AUTHOUR_DEFINED)]
public class RequirementList : Requirement
{
    /// <summary>
    /// The list of requirements that are to be tested.
    /// This is a serialized list so it must be of type Requirement or derived from Requirement or of type System.Object.
    /// </summary>
    public SerializedList m_requirements = new SerializedList(typeof(Requirement));

    /// <summary>
    /// Default Constructor
    /// </summary>
    public RequirementList()
    {
    }

    /// <summary>
    /// Copy Constructor
    /// Make a copy of another Compound Event
    /// </summary>
    /// <param name="a_copy">Compound event to copy</param>
    public RequirementList(RequirementList a_copy)
        : base(a_copy)
    {
        // Null entries are skipped, so the copy can be shorter than the source and later entries
        // move up one place.
        foreach (Requirement req in a_copy.m_requirements)
        {
            if (req != null)
            {
                // Each entry is cloned so that changes to the copy's requirements do not reach the
                // source list.
                m_requirements.Add(req.Clone());
            }
        }
    }

    /// <summary>
    /// Initialize
    /// </summary>
    public virtual void Initialize()
    {
        m_requirements.SetListType(typeof(Requirement));
        m_requirements.LoadList();
    }

    /// <summary>
    /// OnPostLoad
    /// This method is called after the conditions have been loaded from an EventSet
    /// and is used as an opporunity to assert proper checking on compound events.
    /// </summary>
    public virtual void OnPostLoad()
    {
        // A list loaded back with the element type System.Object is narrowed to Requirement, so it
        // enforces the same element type as a new list.
        if(m_requirements.GetListType() == typeof(System.Object))
        {
            m_requirements.SetListType(typeof(Requirement));
        }
    }

    /// <summary>
    /// Clone - <see cref="Requirement.Clone"/>
    /// </summary>
    /// <returns></returns>
    public override Requirement Clone()
    {
        return new RequirementList(this);
    }

    /// <summary>
    /// ValidateRequirement - <see cref="Requirement.ValidateRequirement"/>
    /// </summary>
    /// <param name="a_participant"></param>
    /// <returns></returns>
    public override bool ValidateRequirement(EventParticipant a_participant)
    {
        foreach(Requirement req in m_requirements)
        {
            // This one check covers every entry whatever its operator is. An OR-joined entry that
            // rejects the participant still fails the whole list.
            if(req.ValidateRequirement(a_participant) == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// TestRequirement - <see cref="Requirement.TestRequirement"/>
    /// </summary>
    /// <param name="a_participant"></param>
    /// <returns></returns>
    public override bool TestRequirement(EventParticipant a_participant)
    {
        // An empty list passes, in the same way a Result with no conditions passes.
        if (m_requirements.Count == 0)
        {
            return true;
        }

        // default the logical operation to an AND
        Operator logicalOperation = Operator.ROP_AND;   

        // set the initial result to TRUE since it is validating an AND
        bool result = true;

        // test each requirement
        foreach (Requirement req in m_requirements)
        {
            // Evaluation runs strictly left to right with no precedence, and the operator used is
            // the one stored on the previous entry. For example, A(OR) B(AND) C gives (A || B) &&
            // C.
            switch (logicalOperation)
            {
                case Operator.ROP_AND:
                    // Short-circuit: once the result is false, later AND entries are not evaluated
                    // at all. An OR entry further along can still turn the result back to true.
                    if (result == true)
                    {
                        // Because && binds more loosely than ^, this reads Validate && (NOT ^
                        // Test).
                        result = req.ValidateRequirement(a_participant) && req.GetApplyNOT() ^ req.TestRequirement(a_participant);
                    }
                    break;
                case Operator.ROP_OR:
                    // Once the result is true, OR entries are skipped and their Validate and Test
                    // are never called.
                    if (result == false)
                    {
                        result = req.ValidateRequirement(a_participant) && req.GetApplyNOT() ^ req.TestRequirement(a_participant);
                    }
                    break;
            }

            // grab the next logical operation to perform next time through the loop.
            logicalOperation = req.GetOperator();
        }

        return result;
    }

    /// <summary>
    /// AddRequirement - used to programtically add requirements into this compound event.
    /// </summary>
    /// <param name="a_newReq">Requirement to be added to this compound event</param>
    public void AddRequirement(Requirement a_newReq)
    {
        m_requirements.Add(a_newReq);
    }

    /// <summary>
    /// GetRequirements
    /// </summary>
    /// <returns>list of requirments making up this compound event.</returns>
    public SerializedList GetRequirements()
    {
        return m_requirements;
    }

    /// <summary>
    /// AuditRequirements
    /// This method is called to make sure that every requirement is setup properly.
    ///
    /// This is an attempt to deal with Unity Explicit Serialization so that we can gracefully
    /// remove abandoned requirements.
    /// </summary>
    /// <returns>Returns false if any null requirement was found and removed.
    /// </returns>
    protected bool AuditRequirements()
    {
        // This flag records that a null was found. The return value is its inverse, so the method
        // returns true only when every entry is non-null.
        bool return_value = false;
        int nullCount = 0;

        foreach (Requirement req in m_requirements)
        {
            if (req == null)
            {
                // Null entries cannot be inferred from the surrounding code. They are counted here
                // and removed after the list has been walked.
                nullCount++;
                return_value = true;
            }
        }

        Requirement nullReq = null;
        for (int i = 0; i < nullCount; i++)
        {
            m_requirements.Remove(nullReq);
        }

        return (!return_value);
    }
}
