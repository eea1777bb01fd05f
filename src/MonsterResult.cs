using System;

/// <summary>
/// A result carried by a MonsterEffect. Each effect runs its own clone, undoes it when the effect
/// ends, and tells it when the target dies.
/// </summary>
[Serializable]
public class MonsterResult : Result
{
	/// <summary>
	/// Called once the result belongs to an effect.
	/// </summary>
	public virtual void Initialize(MonsterEffect a_parentEffect)
	{
	}

	/// <summary>
	/// Results that keep per-effect state override this to copy only their settings.
	/// </summary>
	public virtual MonsterResult Clone()
	{
		MonsterResult clone = (MonsterResult)MemberwiseClone();
		if (m_ResultRequirements != null)
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return clone;
	}

	/// <summary>
	/// The participant's effect event data when the result's conditions pass for it, else null.
	/// </summary>
	protected EffectEventData GetEventData(EventParticipant a_participant)
	{
		if (a_participant == null || !TestConditions(a_participant))
		{
			return null;
		}
		return a_participant.GetDataByType<EffectEventData>();
	}

	/// <summary>
	/// Reverts what RunResult did when the effect ends.
	/// </summary>
	public virtual bool UndoResult()
	{
		return true;
	}

	/// <summary>
	/// Called on each pulse of a pulsing effect.
	/// </summary>
	public virtual void Pulse()
	{
	}

	public virtual void OnDeath(EventParticipant a_participant)
	{
	}

	public virtual void Scale(int a_iScaleAmount)
	{
	}
}
