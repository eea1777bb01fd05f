/*
 * Applies a damage effect to every target in the context's target data, delaying each hit by how
 * far the target is from the source object. RunCommand builds one template effect, clones it for
 * each target, and asks GetDelay for that target's delay. The target's EffectBehavior then applies
 * the clone after that delay. The delay is either the distance divided by m_fSpeed or the delay of
 * the first band in m_delayList that contains the distance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Platform.Logging;

public class ApplyStaggeredDamage : ApplyDamageAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public Events m_eDamageEvent;
	/// <summary>
	/// Distance per unit of delay when the delay list is off. Zero or a negative value makes
	/// GetDelay return -1 for every target, even with the delay list on, so no target is hit.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fSpeed = 5.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bPostEventToTarget = false;
	
	/// <summary>
	/// When true, delays come only from m_delayList, and m_fSpeed only has to be positive.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bUseDelayList	= false;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<StaggeredDelay>	m_delayList = new List<StaggeredDelay>();
		

	
	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			return true;
		}
	    CommandTargetData commandData = a_pContext.GetDataByType<CommandTargetData>();
	    if (null == commandData)
	    {
			LogAction(a_pContext, LogLevel.Error, "No target data found in context");
	        return true;
	    }
	    List<GameObject> targets = commandData.GetTargets();
	    if (null == targets || targets.Count == 0)
	    {
	        return true;
	    }
		GameObject gameObject = a_pContext.SourceGameObject;
		if (!gameObject)
		{
			LogAction(a_pContext, LogLevel.Error, "No owner gameobject found for context!");
			return true;
		}
		// Built once and cloned per target below, so each target receives its own effect instance
		// carrying the same results.
		MonsterEffect tmpEffect = new MonsterEffect();
		// The event result is added before the damage result, so it comes first in the effect's
		// result order.
		if (m_bPostEventToTarget)
		{
			PostEventResult postResult = new PostEventResult();
			postResult.m_bPostToTarget = m_bPostEventToTarget;
			postResult.m_eEvent = m_eDamageEvent;
			tmpEffect.AddResult(postResult);
		}
		tmpEffect.AddResult(m_pDamageResult);
		tmpEffect.Duration = m_fDuration;
		tmpEffect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
		// A positive inherited m_fDuration gives a limited effect; zero or a negative value makes
		// it instant.
		if (m_fDuration > 0)
		{
			tmpEffect.m_eDurationType = MonsterEffect.DurationType.DT_LIMITED;
		}
		else
		{
			tmpEffect.m_eDurationType = MonsterEffect.DurationType.DT_INSTANT;
		}
		AbilityInstanceActionData abilityInstanceData = a_pContext.GetDataByType<AbilityInstanceActionData>();
		Transform sourceTransform = gameObject.transform;
		foreach (GameObject pTarget in targets)
		{
			if (!pTarget)
			{
				continue;
			}
			EffectBehavior bhvr = pTarget.GetComponentInChildren<EffectBehavior>();
			if (!bhvr)
			{
				continue;
			}
			MonsterEffect newTmpEffect = tmpEffect.Clone();
			EventParticipant participant = new EventParticipant();
			EffectEventData newData = new EffectEventData();
			if (abilityInstanceData != null)
			{
				AbilityData abilityData = new AbilityData();
				abilityData.SetAbilityId(abilityInstanceData.GetInstance().Template.AbilityId);
				abilityData.Instance = abilityInstanceData.GetInstance();
				participant.AddData(abilityData);
			}
			newData.SetOwner(gameObject);
			newData.SetTarget(pTarget);
			newData.SetEffect(newTmpEffect);
			participant.AddData(newData);
			// A negative delay means none could be found, and that target is skipped entirely
			// rather than hit at once.
			float fDelay = GetDelay( sourceTransform, bhvr.transform );
			if( fDelay >= 0 )
			{
				bhvr.ApplyDelayedEffect( participant, newTmpEffect, fDelay, true );
			}
		}
		return true;
	}
	protected float GetDelay( Transform a_sourceTransform, Transform a_targetTransform )
	{
		float fDelay = -1;
		if(!a_sourceTransform || !a_targetTransform || m_fSpeed <= 0 )
		{
			return fDelay;
		}

		// The distance is rounded to whole units with Math.Round's default round-to-even rule, so
		// 12.5 becomes 12 and 13.5 becomes 14. With m_fSpeed 5, a target 12.4 away rounds to 12
		// and gets a delay of 2.4.
		float fDistance = (float)Math.Round((double) Vector3.Distance(a_sourceTransform.position, a_targetTransform.position), 0);
		if( m_bUseDelayList )
		{
			// iterate delay list
			if(m_delayList == null || m_delayList.Count <= 0)
			{
				return fDelay;
			}
			foreach( StaggeredDelay delay in m_delayList )
			{
				// Bounds are inclusive and the first matching band wins, so overlapping bands
				// resolve by list order. A distance outside every band leaves -1.
				if( fDistance >= delay.m_fMinDistance && fDistance <= delay.m_fMaxDistance )
				{
					fDelay = delay.m_fDelay;
					break;
				}
			}
		}
		else
		{
			fDelay = fDistance / m_fSpeed;
		}
		return fDelay;
	}
}
