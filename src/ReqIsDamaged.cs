using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsDamaged : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsDamaged"/> object using default values.
	/// </summary>
	public ReqIsDamaged()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsDamaged"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsDamaged(ReqIsDamaged a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsDamaged(this);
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
		if (a_target == null)
		{
			return false;
		}

		// Only buildings can count as damaged; other targets always fail, whatever their health.
		if (!a_target.CompareTag(Constants.TAG_BUILDING))
		{
			return false;
		}

		// The damage state is looked up on a child, so the mesh-swap component may sit below the
		// root.
		MeshSwapBehavior meshSwapBehavior = a_target.GetComponentInChildren<MeshSwapBehavior>();
		if (meshSwapBehavior == null)
		{
			return false;
		}

		// Only the DAMAGED state passes; every other state fails.
		if (meshSwapBehavior.DamageState == DamageState.DAMAGED)
		{
			return true;
		}
		return false;
	}
}
