using System;
using UnityEngine;

/// <summary>
/// Knocks the effect's target m_fKnockBackDistance away from the effect's origin (the recorded
/// origination position, else the owner) along the ground, in a hop of m_fKnockBackTime seconds
/// and m_fKnockBackHeight high. A target on the owner's own spot, or its own owner, is knocked
/// straight backwards. Landing on blocked ground is checked when m_bVerifyOpenLanding is set;
/// immunity to knock-back is respected unless m_bOverrideImmunity is set.
/// </summary>
[Serializable]
public class KnockBackResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fKnockBackDistance = 10.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fKnockBackTime = 0.5f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fKnockBackHeight = 5.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bVerifyOpenLanding = true;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_iKnockBackDamage = 0;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bOverrideImmunity = false;

	public KnockBackResult()
	{
	}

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

		DataCacheBehavior targetCache = target.GetComponentInChildren<DataCacheBehavior>();
		if (!targetCache || !targetCache.AgentBehavior || (targetCache.ActorData && targetCache.ActorData.IsDead))
		{
			return false;
		}

		Vector3 targetPos = target.transform.position;
		Vector3 direction = Vector3.zero;
		if (owner != target)
		{
			Vector3? origin = data.GetOriginationPos();
			if (origin == null && owner)
			{
				origin = owner.transform.position;
			}
			if (origin != null)
			{
				direction = targetPos - origin.Value;
			}
		}
		direction.y = 0.0f;
		if (direction.sqrMagnitude < 0.0001f)
		{
			direction = -target.transform.forward;
			direction.y = 0.0f;
		}
		direction.Normalize();

		Vector3 landing = targetPos + direction * m_fKnockBackDistance;
		targetCache.AgentBehavior.KnockBack(new Vector2(landing.x, landing.z), m_fKnockBackTime, m_fKnockBackHeight,
			m_bVerifyOpenLanding, owner, m_iKnockBackDamage, null, m_bOverrideImmunity);
		return true;
	}
}
