using System;

/// <summary>
/// Base class for requirments.
///
/// Must be flagged as serialized
///
/// Priority: P0
/// </summary>
[global::System.Serializable]
[PropertyFlags(PropertyFlags.PF_INTERNAL | PropertyFlags.PF_AUTHOUR_DEFINED)]
public class Requirement
{
    /// <summary>
    /// EOperator
    /// Determins how this requirement is logically combined with the requirement
    /// that preceeds it.
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// The operator on the first requirement in a list is never used to combine it with
        /// anything; only the operator of each earlier entry decides how the next one is joined.
        /// </summary>
        ROP_AND,    // && -> use logical AND when combining this requirment witht the one that preceeds it.
        ROP_OR      // || -> use logical OR when combining this requirment witht the one that preceeds it.
    }

    /// <summary>
    /// NOT is applied to the TestRequirement result only. A failing ValidateRequirement still makes
    /// the entry false whatever this flag says.
    /// </summary>
    public bool m_applyNOT = false;                     // If true than apply a NOT to the final test value.
    public Operator m_operator = Operator.ROP_AND;      // What logical operation to perform between this requirment and the previous one.

    /// <summary>
    /// Default Constructor
    /// </summary>
    public Requirement()
    {
    }

    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="a_copy">Requirement to copy</param>
    public Requirement(Requirement a_copy)
    {
        // Only the base fields are copied here, so a derived class must copy its own fields in its
        // own copy constructor.
        m_applyNOT = a_copy.m_applyNOT;
        m_operator = a_copy.m_operator;
    }

    /// <summary>
    /// Clone
    /// Creates a copy of any Requirement
    ///
    /// Must be overriden by every derived class in order function as intended.
    /// 
    /// Example:
    /// 
    /// public class FooRequirement : Requirement
    /// {
    ///     public override Requirement Clone()
    ///     {
    ///         return new FooRequirement(this);
    ///     }
    /// }
    /// </summary>
    /// <returns>New copy of this requirement.</returns>
    public virtual Requirement Clone()
    {
        // A derived class that does not override this is cloned as a plain Requirement and loses
        // its type and its extra fields.
        return new Requirement(this);
    }

    /// <summary>
    /// ValidateRequirement
    /// Allows a requirement to call verify that it's getting what it expected from the EventParticipant.
    ///
    /// Notice that it gets back the entire participant, not the object that it was expecting.  This is mainly because
    /// of the AND/OR operator that requirements have.  It is up to the requirement to only do it's thing if it gets what
    /// it wants to see.
    ///
    /// Example:
    /// 
    /// class CheckStateRequirement : Requirement
    /// {
    ///     public override bool ValidateRequirement(EventParticipant a_participant)
    ///     {
    ///         return (a_participant is StateCheckTrigger);
    ///     }
    /// }
    /// </summary>
    /// <param name="a_participant">EventParticipant that caused this requirement to get called</param>
    /// <returns>true if the requirment sees what it is expecting.</returns>
    public virtual bool ValidateRequirement(EventParticipant a_participant)
    {
        // The base accepts any participant. Returning false in a derived class makes the entry
        // count as false even when m_applyNOT is set.
        return true;
    }

    /// <summary>
    /// TestRequirement - used by event system
    /// 
    /// Used to determine if an event has satisified an event requirement
    /// 
    /// Example:
    /// 
    /// class CheckStateRequirement : Requirement
    /// {
    ///     public override bool TestRequirement(EventParticipant a_participant)
    ///     {
    ///         return (a_participant as StateCheckTrigger).StateValue < m_value,
    ///     }
    /// }
    /// </summary>
    /// <param name="a_participant">EventParticipant receiving the event</param>
    /// <returns>true if this requirement was satisified</returns>
    public virtual bool TestRequirement(EventParticipant a_participant)
    {
        // The base always passes, so a plain Requirement with m_applyNOT set always evaluates to
        // false.
        return true;
    }

    /// <summary>
    /// SetApplyNOT - used by editing code.
    /// </summary>
    /// <param name="a_val"></param>
    public void SetApplyNOT(bool a_val)
    {
        m_applyNOT = a_val;
    }

    /// <summary>
    /// GetApplyNOT - used by the event system
    /// </summary>
    /// <returns>the value of m_applyNOT</returns>
    public bool GetApplyNOT()
    {
        return m_applyNOT;
    }

    /// <summary>
    /// SetOperator - used by editing code
    /// </summary>
    /// <param name="a_op">Operator value that was selected by the designer.</param>
    public void SetOperator(Operator a_op)
    {
        m_operator = a_op;
    }

    /// <summary>
    /// GetOperator - used by the event system.
    /// </summary>
    /// <returns>the currently selected Operator</returns>
    public Operator GetOperator()
    {
        return m_operator;
    }
}

/// <summary>
/// RequirementState
/// Stores the current state of a particular requirement.
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class RequirementState
{
    public Requirement m_requirement;       // Pointer to the actual requirement
    /// <summary>
    /// Stored as an int rather than a bool, so it can hold more than a pass or fail value.
    /// </summary>
    public int m_result;                    // cached test result.
}
