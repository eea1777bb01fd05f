using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqIsMovementType : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqIsMovementType"/> object using default values.
	/// </summary>
	public ReqIsMovementType()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqIsMovementType"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqIsMovementType(ReqIsMovementType a_copy)
		: base(a_copy)
	{
		this.m_LayerToCheck = a_copy.m_LayerToCheck;
		this.m_checkTarget = a_copy.m_checkTarget;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqIsMovementType(this);
	}

	/// <see cref="Requirement.TestRequirement"/>
	public override bool TestRequirement(EventParticipant a_participant)
	{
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

				if (objectToCheck)
				{
					// The movement component is searched in children, which differs from the
					// root-level lookup in ReqCanPathToPoint.
					MoveToBehavior moveToBehavior = objectToCheck.GetComponentInChildren<MoveToBehavior>();
					
					if (moveToBehavior)
					{
						// ActiveMovementLayer is treated as bit flags, so the check passes if the
						// chosen layer bit is set, even when other layers are set too.
						return BitOperations.IsSet(moveToBehavior.ActiveMovementLayer, m_LayerToCheck);
					}
				}
			}
		}
		return false;
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_checkTarget;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MoveToBehaviorTemplate.MovementLayer m_LayerToCheck = MoveToBehaviorTemplate.MovementLayer.Ground;
}
