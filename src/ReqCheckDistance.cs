using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable]
public class ReqCheckDistance : ReqNumeric
{
    /// <summary>
    /// Initialize a new <see cref="ReqCheckDistance"/> object using default values.
    /// </summary>
    public ReqCheckDistance()
		: base(OPERATOR_TYPE.OPERATOR_LESS_THAN_EQ, 20.0f)
    {
    }

    /// <summary>
    /// Copy Constructor. Initialize a new <see cref="ReqCheckDistance"/> object using
    /// the values from the supplied object.
    /// </summary>
    /// <param name="a_copy">The object to copy values from.</param>
    public ReqCheckDistance(ReqCheckDistance a_copy)
        : base(a_copy)
    {

    }

    /// <see cref="Requirement.Clone"/>
    public override Requirement Clone()
    {
        ReqCheckDistance result = new ReqCheckDistance(this);
        return result;
    }

    /// <summary>
    /// Returns the straight-line world distance between target and owner, compared by default as
    /// "&lt;= 20".
    /// </summary>
    protected override float GetNumericArgument(EventParticipant a_participant, ref bool a_valid)
    {
        float result = 0.0f;
        if (a_participant != null)
        {

            EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();
            if (a_effectEvent != null)
            {
                // If the target or the owner is missing, the result is marked invalid.
                GameObject a_target = a_effectEvent.GetTarget();
                GameObject a_owner = a_effectEvent.GetOwner();
				// For example, an owner at (0,0,0) and a target at (3,0,4) give 5, which passes
				// the default "<= 20".
				if (a_target == null || a_owner == null)
				{
					a_valid = false;
				}
				else
				{
					result = Vector3.Distance(a_target.transform.position, a_owner.transform.position);
				}
            }
        }
        return result;
    }
}
