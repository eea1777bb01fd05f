using UnityEngine;

/// <summary>
/// Get the owners health as a percentage. 
/// 
/// Checks to ensure that the percentage is in the range of  0.0 to 1.0
/// </summary>
public class ReqCheckHealth : ReqNumeric
{
	/// <summary>
	/// Initialize a new <see cref="ReqCheckHealth"/> object using default values.
	/// </summary>
	public ReqCheckHealth()
		: base(OPERATOR_TYPE.OPERATOR_LESS_THAN_EQ, 0.5f)
	{		
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqCheckHealth"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqCheckHealth(ReqCheckHealth a_copy)
		: base(a_copy)
	{
		this.m_checkTarget = a_copy.m_checkTarget;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		ReqCheckHealth result = new ReqCheckHealth(this);
		return result;
	}

	/// <summary>
	/// Returns the chosen object's health as a fraction from 0 to 1, compared by default as "&lt;=
	/// 0.5".
	/// </summary>
	protected override float GetNumericArgument(EventParticipant a_participant, ref bool a_valid)
	{
		float result = 0.0f;
		if (a_participant != null)
		{
			EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();
			if (a_effectEvent != null)
			{
				GameObject objectToCheck = null;
				if (m_checkTarget)
				{
					objectToCheck = a_effectEvent.GetTarget();
				}
				else
				{
					objectToCheck = a_effectEvent.GetOwner();
				}


				ActorData checkableActorData = (objectToCheck != null) ? objectToCheck.GetComponent<ActorData>() : null;
                // A MaxHealth of zero or less is skipped to avoid dividing by zero, so the result
                // stays 0 and passes the default "<= 0.5".
                if (checkableActorData != null && checkableActorData.MaxHealth > 0.0f)
                {
					// For example, 30 health out of 120 gives 0.25; overhealed or negative values
					// are clamped into the range.
					result = MathUtility.Clamp(checkableActorData.Health / checkableActorData.MaxHealth, 0.0f, 1.0f);
                }
			}
		} 
		return result;
		
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private bool m_checkTarget;

}
