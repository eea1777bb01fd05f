using System;
using UnityEngine;

/// <summary>
/// The healing an ApplyHealingActionBase carries in its effect. Subclasses say how much health a
/// target gets back; the health never rises above the target's maximum, and dead targets are not
/// healed.
/// </summary>
[Serializable]
public abstract class ApplyHealingBase : MonsterResult
{
	/// <summary>
	/// The health a_target gets back.
	/// </summary>
	protected abstract float GetHealingAmount(ActorData a_target);

	public override bool RunResult(EventParticipant a_participant)
	{
		EffectEventData data = GetEventData(a_participant);
		if (data == null || !data.GetTarget())
		{
			return false;
		}

		ActorData actorData = data.GetTarget().GetComponentInChildren<ActorData>();
		if (!actorData || actorData.IsDead)
		{
			return false;
		}

		float amount = GetHealingAmount(actorData);
		if (amount > 0.0f)
		{
			// The Health setter clamps to the maximum.
			actorData.Health = actorData.Health + amount;
		}
		return true;
	}
}
