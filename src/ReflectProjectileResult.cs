/*
 * When its conditions pass, this result finds the ActorData on the effect's target and calls
 * AddReflectProjectiles on it; UndoResult calls RemoveReflectProjectiles on that same actor. A
 * null participant, failed conditions, or missing EffectEventData, target or ActorData each return
 * false before anything changes.
 */
using System;
using Platform;

[Serializable]
public class ReflectProjectileResult : MonsterResult
{
	ActorData m_actorData;
	
	public ReflectProjectileResult()
	{
	
	}
	
	public override MonsterResult Clone()
	{
		ReflectProjectileResult clone = new ReflectProjectileResult();
		
		if ( m_ResultRequirements != null )
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();		
		}
		
		return clone;
	}
	
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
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
		
		UnityEngine.GameObject targetObject = data.GetTarget();
		if (targetObject == null)
		{
			return false;
		}
		
		// Kept in the field so UndoResult removes the reflect from the same actor it was added to.
		m_actorData = targetObject.GetComponent<ActorData>();
		if (m_actorData == null)
		{
			return false;
		}
		
		m_actorData.AddReflectProjectiles();

		return true;
	}

	public override bool UndoResult()
	{
		if ( m_actorData )
		{
			m_actorData.RemoveReflectProjectiles();
		}

		return true;
	}
}
