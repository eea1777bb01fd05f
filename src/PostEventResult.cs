using System;
using UnityEngine;

/// <summary>
/// Posts m_eEvent when its effect runs: to the effect's target when m_bPostToTarget is set,
/// otherwise to the effect's owner. The event carries the owner as originator and attacker, as
/// PostEventAction's and PostEventAnimAction's events do.
/// </summary>
[Serializable]
public class PostEventResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public Events m_eEvent;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bPostToTarget = true;

	public override bool RunResult(EventParticipant a_participant)
	{
		EffectEventData data = GetEventData(a_participant);
		if (data == null)
		{
			return false;
		}

		GameObject owner = data.GetOwner();
		GameObject target = data.GetTarget();
		GameObject recipient = m_bPostToTarget ? target : owner;
		if (!recipient)
		{
			return false;
		}

		EffectResultData resultData = new EffectResultData();
		resultData.SetOriginator(owner);
		resultData.SetTarget(target);
		resultData.SetEvent(m_eEvent);

		AttackData attackData = new AttackData();
		attackData.SetAttacker(owner);
		attackData.SetSource(owner);

		EventManager.NotifyEvent(recipient, m_eEvent, resultData, attackData, a_participant.GetDataByType<AbilityData>());
		return true;
	}
}
