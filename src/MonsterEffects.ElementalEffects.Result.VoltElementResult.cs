/*
 * Volt variant of ActiveElementResult. Instead of ramp animations it places a pooled visual on the
 * target and sets the VOLT value on the target's AnimationBehavior, and CleanUpVisual sets it back
 * to false. RunResult fills the same inherited fields, so UndoResult and OnDeath rely on it having
 * run. Undo unregisters the attack handler and cleans up immediately, with no ramp-out.
 */
using UnityEngine;

public class VoltElementResult : ActiveElementResult
{
	public VoltElementResult ()
	{
	}
	
	public override MonsterResult Clone()
	{
		// Only ActiveElement is copied. This class never reads the animation flag.
		VoltElementResult clone = new VoltElementResult();
		clone.ActiveElement = m_activeElement;
		return clone;
	}
	
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
			return false;
	
		if (!TestConditions(a_participant))
			return false;

		EffectEventData pData = a_participant.GetDataByType<EffectEventData>();
		if (pData == null)
			return false;
			
		ElementData elementData = a_participant.GetDataByType<ElementData>();
		if (elementData == null)
			return false;
			
		// Stored before the element is resolved, so OnDeath can pass it on even when a later check
		// fails.
		m_elementDeathData = elementData;
		
		if (m_activeElement == null)
		{
            m_element = elementData.GetElement();
		}
		else
		{
			m_element = m_activeElement.GetComponent<Element>();
		}
		
		m_effectOwner = pData.GetOwner();
		
		m_target = pData.GetTarget();
		if (!m_target || !m_effectOwner)
		{
			return false;
		}
			
		m_targetTransform = m_target.transform;
		m_targetCacheBehavior = m_target.GetComponentInChildren<DataCacheBehavior>();
		// Both are required, because RunResult ends by setting the VOLT value on the
		// AnimationBehavior.
		if(m_targetCacheBehavior == null)
			return false;
		if(m_targetCacheBehavior.AnimationBehavior == null)
			return false;
		if(m_element == null)
			return false;

		if (m_parentEffect != null)
		{
		    m_effect = m_parentEffect.Clone() as MonsterElementalEffect;
		}
		
        if (m_effect == null)
        {
			m_effect = new MonsterElementalEffect();
			m_effect.GenId();
			m_effect.Initialize();
			m_effect.m_eElementType = m_element.m_elementType;
			m_effect.DurType = MonsterEffect.DurationType.DT_LIMITED;
			m_effect.m_fMaxDuration = m_element.m_fMaxDuration;
			m_effect.m_fDurationPerHit = m_element.m_fDurationPerHit;
			m_effect.Duration = m_element.m_fDurationPerHit;
			
			VoltElementResult ear = new VoltElementResult();
			m_effect.AddResult(ear);
		}
			
		// Combo and turret buildings get a random m_buildingFx entry. Every other actor type, not
		// only HQ, gets m_multiTileFx.
		if (m_targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_ComboBuilding || 
			m_targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_TurretBuilding)
		{
			if (m_element.m_buildingFx.Count > 0)
			{
				int iIndex = Random.Range(0, m_element.m_buildingFx.Count);
				PlayAnimationEffects(m_element.m_buildingFx[iIndex]);
			}
		}
		else
		{
			PlayAnimationEffects(m_element.m_multiTileFx);			
		}

		if (m_targetCacheBehavior && m_element.m_buildingImpactFx != null)
		{
			m_targetCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_ON_ATTACK, OnAttack);		
		}
		
		// Sets VOLT only after the visual and event registration succeed. CleanUpVisual sets it
		// back to false.
		m_targetCacheBehavior.AnimationBehavior.SetValue(Constants.VOLT, true);

		return true;
	}
	
	protected override void PlayAnimationEffects(GameObject a_effectPrefab)
	{
		// Places the pooled visual on the target without looking up an Animation or starting a
		// looping sound, so no ramp or loop timers run.
		if (m_element == null || !a_effectPrefab)
			return;
			
		m_visualEffect = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(a_effectPrefab);
		if (!m_visualEffect)
			return;

		m_visualEffectTransform = m_visualEffect.transform;
	    m_visualEffectTransform.position = m_targetTransform.position;
		PoolManager.SetObjectParent(m_visualEffectTransform, m_targetTransform);
		PoolManager.RestartParticleSystems(m_visualEffect);
	}
	
	public override bool UndoResult()
	{
		if (m_targetCacheBehavior && m_targetCacheBehavior.EventMgr && m_element.m_buildingImpactFx != null)
		{
			m_targetCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_ON_ATTACK, OnAttack);
		}
		// Cleans up straight away, because no ramp-out exists for volt.
		CleanUpVisual(null);
		return true;
	}
	
	public override void OnDeath(EventParticipant a_participant)
	{
		if (m_element.m_buildingDeathAction != null && m_targetCacheBehavior.ActorData.m_ActorType != ActorType.AT_HQBuilding)
		{
			a_participant.AddData(m_elementDeathData);
			m_targetCacheBehavior.DamageBehavior.ReplaceDeathAction(m_element.m_buildingDeathAction);
		}
		
		UndoResult();
	}
	
	/// <summary>
	/// Clears the VOLT value before returning the visual to the pool, so the target's animation
	/// state ends even when no visual was spawned.
	/// </summary>
	protected override void CleanUpVisual (TimerWheel.Timer a_timer)
	{
		if (m_targetCacheBehavior && m_targetCacheBehavior.AnimationBehavior)
		{
			m_targetCacheBehavior.AnimationBehavior.SetValue(Constants.VOLT, false);
		}
		if (m_visualEffect != null)
		{
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_visualEffect);
			m_visualEffect = null;    
		}
	}
}
