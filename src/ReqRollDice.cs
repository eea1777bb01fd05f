using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqRollDice : ReqNumeric
{
    /// <summary>
    /// Initialize a new <see cref="ReqRollDice"/> object using default values.
    /// </summary>
    public ReqRollDice()
        : base(OPERATOR_TYPE.OPERATOR_LESS_THAN_EQ, 50.0f)
    {
    }

    /// <summary>
    /// Copy Constructor. Initialize a new <see cref="ReqRollDice"/> object using
    /// the values from the supplied object.
    /// </summary>
    /// <param name="a_copy">The object to copy values from.</param>
    public ReqRollDice(ReqRollDice a_copy)
        : base(a_copy)
    {
    }

    /// <see cref="Requirement.Clone"/>
    public override Requirement Clone()
    {
        ReqRollDice result = new ReqRollDice(this);
        return result;
    }

    protected override float GetNumericArgument(EventParticipant a_participant, ref bool a_valid)
    {
        // The int overload of Range excludes its upper bound, so rolls run from 0 to 99. With the
        // default "<= 50", 51 of 100 values pass, a 51% chance.
        float result = UnityEngine.Random.Range(0, 100);
        return result;
    }
}
