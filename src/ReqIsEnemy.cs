using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsEnemy : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsEnemy"/> object using default values.
	/// </summary>
	public ReqIsEnemy()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsEnemy"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsEnemy(ReqIsEnemy a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsEnemy(this);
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


		// The team comes from the owner's own TeamBehavior, which is passed even when it is
		// absent.
		if (AcquireTargetBehavior.IsEnemy(a_source.GetComponent<TeamBehavior>(), a_target))
		{
			return true;
		}
		return false;
	}
}
