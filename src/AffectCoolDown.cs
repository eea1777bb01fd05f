/*
 * Changes the remaining cooldown of one ability on the effect's target, finding the ability by the
 * id on the AbilityTemplate of a referenced game object. RunResult checks these in order and
 * returns false at the first one missing: the participant, the ability object and its template,
 * the conditions, the effect data, and the target with its ability behavior.
 */
using System;

[System.Serializable]
public class AffectCoolDown : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public UnityEngine.GameObject m_Ability;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fCooldownAdjustment = 1.0f;

	public AffectCoolDown() { }

	public override MonsterResult Clone()
	{
		AffectCoolDown data = new AffectCoolDown();
		data.m_fCooldownAdjustment = m_fCooldownAdjustment;
		data.m_Ability = m_Ability;
		if (m_ResultRequirements != null)
		{
			data.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return data;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if(a_participant == null)
		{
			return false;
		}

		if ( !m_Ability )
		{
			return false;
		}

		AbilityTemplate template = m_Ability.GetComponent<AbilityTemplate>();
		if (!template)
		{
			return false;
		}
		
		if (!TestConditions(a_participant))
		{
			return false;
		}
		
		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		if (data == null)
		{
			return false;
		}
		
		UnityEngine.GameObject pTarget = data.GetTarget();
		if (pTarget == null)
		{
			return false;
		}

		AbilityBehavior pAbilityBehavior = pTarget.GetComponentInChildren<AbilityBehavior>();
		if (!pAbilityBehavior)
		{
			return false;
		}
		
		AbilityInstance instance = pAbilityBehavior.GetAbilityById(template.AbilityId);
		// Acts only when the target has that ability and it is currently cooling down; otherwise
		// nothing changes.
		if (instance == null || !instance.IsOnCooldown())
		{
			return false;
		}
		
		instance.AdjustActiveCooldown(m_fCooldownAdjustment);

		return true;
	}
}
