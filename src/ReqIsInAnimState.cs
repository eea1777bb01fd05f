using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable]
public class ReqIsInAnimState : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsInAnimState"/> object using default values.
	/// </summary>
	public ReqIsInAnimState()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsInAnimState"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsInAnimState(ReqIsInAnimState a_copy)
		: base(a_copy)
	{
		this.m_AnimStateName = a_copy.m_AnimStateName;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsInAnimState(this);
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

		// The animation component is searched in children, since it need not sit on the root
		// object.
		AnimationBehavior a_animationBehavior = a_target.GetComponentInChildren<AnimationBehavior>();

		if (a_animationBehavior == null)
		{
			return false;
		}

		return a_animationBehavior.IsInState(this.m_AnimStateName);
	}

	/// <summary>
	/// This field has no PF_SAVE flag; the copy constructor still copies it.
	/// </summary>
	public string m_AnimStateName;
}
