using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsBehindActor : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsBehindActor"/> object using default values.
	/// </summary>
	public ReqIsBehindActor()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsBehindActor"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsBehindActor(ReqIsBehindActor a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsBehindActor(this);
	}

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
		GameObject a_owner = a_effectEvent.GetOwner();
		if (a_target == null || a_owner == null)
		{
			return false;
		}

		// A negative z in the owner's local space puts the target behind the plane through the
		// owner, not only in a rear cone.
		if (a_owner.transform.InverseTransformPoint(a_target.transform.position).z < 0.0f)
		{
			return true;
		}

		return false;
	}	
}
