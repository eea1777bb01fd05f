/*
 * Creates an area effect through the target's area-effect behavior and destroys it on undo. The
 * ability instance comes from the participant's ability data when present, and the owner is passed
 * only when it is not the target itself.
 */
using UnityEngine;

[System.Serializable]
public class ApplyAoeResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AreaEffects m_AreaEffect = new AreaEffects();
	
	protected ApplyAreaEffectsBehavior m_actorAoeBehavior;

	public ApplyAoeResult() { }

	public override MonsterResult Clone()
	{
		ApplyAoeResult data = new ApplyAoeResult();
		data.m_AreaEffect = m_AreaEffect;
		if (m_ResultRequirements != null)
		{
			data.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return data;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}

		if (TestConditions(a_participant) == false)
		{
			return false;
		}

		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		if (data == null)
		{
			return false;
		}
		GameObject pOwner = data.GetOwner();
		GameObject pTarget = data.GetTarget();

		if (pTarget == null)
		{
			return false;
		}
	
		// Kept in a field so UndoResult destroys the area effect on the same behavior; undo clears
		// it, making a second undo do nothing.
		m_actorAoeBehavior  = pTarget.GetComponentInChildren<ApplyAreaEffectsBehavior>();
		
		if( m_actorAoeBehavior )
		{
			AbilityInstance pInstance =  null;
			
			AbilityData pAbilityData = a_participant.GetDataByType<AbilityData>();
			if( pAbilityData != null )
			{
				pInstance = pAbilityData.Instance;
			}
			
			m_actorAoeBehavior.CreateAreaEffect(m_AreaEffect, 0, pInstance,  pOwner!=pTarget ? pOwner : null );
		}

		// Returns true even if the target has no such behavior and nothing was created.
		return true;
	}

	public override bool UndoResult()
	{
		if (m_actorAoeBehavior)
		{
			m_actorAoeBehavior.DestroyAreaEffect(m_AreaEffect);
			m_actorAoeBehavior = null;
		}
		
		return true;
	}
}
