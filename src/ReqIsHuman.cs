using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsHuman : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsHuman"/> object using default values.
	/// </summary>
	public ReqIsHuman()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsHuman"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsHuman(ReqIsHuman a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsHuman(this);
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
		if (a_target == null)
		{
			return false;
		}

		// The check is tag-only, so a human target without the tag fails.
		if (a_target.CompareTag(Constants.TAG_HUMAN))
		{
			return true;
		}

		return false;
	}
}
