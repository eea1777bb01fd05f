using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsAlly : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsAlly"/> object using default values.
	/// </summary>
	public ReqIsAlly()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsAlly"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsAlly(ReqIsAlly a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsAlly(this);
	}

	/// <see cref="Requirement.TestRequirement"/>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}

		EffectEventData a_effectEvent = a_participant.GetDataByType<EffectEventData>();

		if (a_effectEvent == null)
		{
			return false;
		}

		GameObject a_target = a_effectEvent.GetTarget();
		GameObject a_source = a_effectEvent.GetOwner();
		if (a_target == null || a_source == null)
		{
			return false;
		}


		// "Ally" means anything that is not an enemy, so a neutral target, or a source with no
		// TeamBehavior, may count as an ally depending on IsEnemy.
		if (!AcquireTargetBehavior.IsEnemy(a_source.GetComponent<TeamBehavior>(), a_target))
		{
			return true;
		}
		return false;
	}
}
