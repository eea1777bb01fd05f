/*
 * Heals each target in the context's target data. It builds one healing effect from the result a
 * subclass supplies, clones it per target, and applies it at once through the target's
 * EffectBehavior. The flat and scaled subclasses differ only in which healing result they create
 * and return through GetHealingResult.
 */
using UnityEngine;

using System.Collections.Generic;
[HideInInspector]
public abstract class ApplyHealingActionBase : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDuration;

	/// <summary>
	/// Called once per RunCommand; the returned result goes into the template effect that every
	/// target's clone copies.
	/// </summary>
	public abstract ApplyHealingBase GetHealingResult();
	
	public override bool RunCommand( GameActionContext a_pContext )
	{
	    if (a_pContext == null)
	    {
	        // Unlike the other early exits, which return true, a null context returns false.
	        return false;
	    }
	    CommandTargetData commandData = a_pContext.GetDataByType<CommandTargetData>(null);
	    if(commandData == null)
	    {
			LogAction(a_pContext,Platform.Logging.LogLevel.Error,"No target data found in context");
	        return true;
	    }
	    List<GameObject> targets = commandData.GetTargets();
	    if (targets == null || targets.Count == 0)
	    {
	        return true;
	    }
	    MonsterEffect pEffect = new MonsterEffect();
	    pEffect.AddResult(GetHealingResult());
	    pEffect.Duration = m_fDuration;
	    pEffect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;
	    // A positive m_fDuration gives a limited effect lasting that long; zero or less applies it
	    // instantly.
	    if(m_fDuration > 0)
	    {
	        pEffect.m_eDurationType = MonsterEffect.DurationType.DT_LIMITED;
	    }
	    else
	    {
	        pEffect.m_eDurationType = MonsterEffect.DurationType.DT_INSTANT;
	    }
	    AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>(null);
	    foreach (GameObject targetObject in targets)
	    {
	        if (!targetObject)
	        {
	            continue;
	        }
	        // Targets without an EffectBehavior on themselves or a child are skipped silently.
	        EffectBehavior bhvr = targetObject.GetComponentInChildren<EffectBehavior>();
	        if (!bhvr)
	        {
	            continue;
	        }
	        MonsterEffect tmpEffect = pEffect.Clone();
	        EventParticipant pParticipant = new EventParticipant();
	        if (null != abilityData)
	        {
	            AbilityData ad = new AbilityData();
	            ad.SetAbilityId(abilityData.GetInstance().Template.AbilityId);
	            ad.Instance = abilityData.GetInstance();
	            pParticipant.AddData(ad);
	        }
	        EffectEventData pData = new EffectEventData();
	        pData.SetOwner(a_pContext.SourceGameObject);
	        pData.SetTarget(targetObject);
	        pData.SetEffect(tmpEffect);
	        pParticipant.AddData(pData);
	        // Each target gets its own clone, with ability data added first when present and the
	        // effect event data after it.
	        bhvr.ApplyEffect(pParticipant, tmpEffect, true);
	    }
	    return true;
	}
}
public class ApplyFlatHealingAction : ApplyHealingActionBase
{
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public ApplyFlatHealing m_pHealingResult;

        /// <summary>
        /// The result is created here so that a freshly constructed action has one to return from
        /// GetHealingResult.
        /// </summary>
        public ApplyFlatHealingAction ()
    {
		m_pHealingResult = new ApplyFlatHealing ();
	}

	public override ApplyHealingBase GetHealingResult ()
	{
		return m_pHealingResult;
	}
}
public class ApplyScaledHealingAction : ApplyHealingActionBase
{
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public ApplyScaledHealing m_pHealingResult;

        public ApplyScaledHealingAction ()
    {
		m_pHealingResult = new ApplyScaledHealing ();
	}

	public override ApplyHealingBase GetHealingResult ()
	{
		return m_pHealingResult;
	}
}
