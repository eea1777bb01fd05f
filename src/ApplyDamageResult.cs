using System;
using UnityEngine;

/// <summary>
/// The damage an ApplyDamageAction or ApplyDamageAnimAction carries in its effect: an attack of
/// m_fDamageAmount from the effect's owner, sent to the target as EVENT_ON_ATTACK so the target's
/// DamageBehavior applies its own modifiers and rules. With DF_PERCENTAGE the amount is a
/// percentage of the target's maximum health (25 on a 400 HP target is 100).
/// </summary>
[Serializable]
public class ApplyDamageResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDamageAmount = 1.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public DamageFlag m_eDamageFlags = DamageFlag.DF_NONE;

	public override bool RunResult(EventParticipant a_participant)
	{
		EffectEventData data = GetEventData(a_participant);
		if (data == null || !data.GetTarget())
		{
			return false;
		}

		GameObject owner = data.GetOwner();
		GameObject target = data.GetTarget();
		if (target == null)
		{
			return false;
		}

		float damage = m_fDamageAmount;
		DamageFlag flags = m_eDamageFlags;
		if (BitOperations.IsSet(flags, DamageFlag.DF_PERCENTAGE))
		{
			ActorData targetData = target.GetComponentInChildren<ActorData>();
			damage = targetData ? targetData.MaxHealth * (m_fDamageAmount / 100.0f) : 0.0f;
		}
		else if (owner)
		{
			// The owner's own modifiers (a held weapon, an element) change what it deals.
			ActorData ownerData = owner.GetComponentInChildren<ActorData>();
			if (ownerData)
			{
				ownerData.ApplyDamageModification(a_participant, ref damage, ref flags);
			}
		}

		AttackData attackData = new AttackData();
		attackData.SetAttacker(owner);
		attackData.SetSource(owner);
		attackData.SetDamage(damage);
		attackData.SetDamageFlags(flags);

		EffectResultData resultData = new EffectResultData();
		resultData.SetEvent(Events.EVENT_ON_ATTACK);
		resultData.SetTarget(target);
		resultData.SetOriginator(owner);

		EventManager.NotifyEvent(target, Events.EVENT_ON_ATTACK, attackData, resultData, a_participant.GetDataByType<AbilityData>(), data);
		return true;
	}
}
