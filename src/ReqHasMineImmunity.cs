using UnityEngine;

/// <summary>
/// This class requires that the target has immunity from mines.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqHasMineImmunity : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqHasMineImmunity"/> object using default values.
	/// </summary>
	public ReqHasMineImmunity()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqHasMineImmunity"/> object using
	/// the values from the supplied object. 
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqHasMineImmunity(ReqHasMineImmunity a_copy)
		: base(a_copy)
	{
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqHasMineImmunity(this);
	}

	/// <summary>
	/// Passes only when the target has ActorData and that data reports immunity to mines.
	/// </summary>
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

		ActorData a_data = a_target.GetComponent<ActorData>();

		return a_data != null && a_data.ImmuneToMines;
	}
}
