/*
 * Finds an Element for an effect target, either from the assigned ActiveElement object or from the
 * ElementData the participant carries. It then attaches pooled visuals, a looping sound and impact
 * FX to that target. RunResult stores the target, its DataCacheBehavior and the element in fields,
 * and UndoResult, OnDeath, OnAttack and the timer callbacks read them later, so RunResult has to
 * succeed before those run. The visual plays a ramp-up, then a loop started by a TimerWheel timer
 * set to the ramp-up clip length, then a ramp-out on undo, and CleanUpVisual hands the pooled
 * object back. While the result is active, each attack event on the target replays the impact FX.
 */
using UnityEngine;

// A result that activates or deactivates an element.   If an existing element does not already exist
// in the effect, we create one.   We also create and manage visuals in this result.
public class ActiveElementResult : MonsterResult
{
	/// <summary>
	/// Optional element prefab. When it is null, RunResult uses the element carried in the
	/// participant's ElementData instead. Clone copies it.
	/// </summary>
	public GameObject	m_activeElement;
	
	/// <summary>
	/// The element resolved by RunResult. Every visual, sound and death method reads it afterwards.
	/// </summary>
	protected Element	m_element;
	/// <summary>
	/// Pooled visual instance and its cached transform. They are null until PlayAnimationEffects
	/// obtains one and again after CleanUpVisual.
	/// </summary>
	protected GameObject	m_visualEffect;
    protected Transform	m_visualEffectTransform;
	protected GameObject	m_target;
	protected Transform		m_targetTransform;
	protected GameObject	m_effectOwner;
	/// <summary>
	/// Animation found on the pooled visual. When it is null, PlayRampOutAnimation skips straight
	/// to CleanUpVisual.
	/// </summary>
	protected Animation	m_effectAnimation;
	/// <summary>
	/// Target's cache component, looked up in its children. It gives access to the event manager,
	/// actor type and damage behavior.
	/// </summary>
	protected DataCacheBehavior	m_targetCacheBehavior;
	
	protected MonsterElementalEffect m_effect;

	/// <summary>
	/// RunResult can clear this from ElementData, but nothing in this class sets it back to true,
	/// so once cleared it stays cleared for this instance. Clone copies it.
	/// </summary>
	public bool 			m_bPlayAnimations = true;
	/// <summary>
	/// ElementData kept so OnDeath can add it to the dying participant along with the element's
	/// death action.
	/// </summary>
	protected ElementData	m_elementDeathData;
	
    protected MonsterElementalEffect m_parentEffect;
	
	public ActiveElementResult ()
	{
	}
	
	public GameObject ActiveElement
	{
		set { m_activeElement = value; }
		get { return m_activeElement; }
	}
	
	public Element Element
	{
		get { return m_element; }
	}
	
    public override void Initialize(MonsterEffect a_parentEffect)
    {
        base.Initialize(a_parentEffect);

        // If this result has a parent element, cache it.
        if (a_parentEffect.Equals(typeof(MonsterElementalEffect)))
        {
            m_parentEffect = (MonsterElementalEffect)a_parentEffect;
        }
    }
	
	/// <summary>
	/// Only configuration is copied. Runtime fields start empty, so each clone resolves its own
	/// element and target when it runs.
	/// </summary>
	public override MonsterResult Clone()
	{
		ActiveElementResult clone = new ActiveElementResult();
		clone.ActiveElement = m_activeElement;
		clone.m_bPlayAnimations = m_bPlayAnimations;
		return clone;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
			return false;
	
		if (!TestConditions(a_participant))
			return false;
			
		ElementData elementData = a_participant.GetDataByType<ElementData>();
		if (elementData == null)
			return false;
		
		// The assigned prefab takes precedence. The participant's element is only used when no
		// prefab was assigned.
		if (m_activeElement == null)
		{
			m_element = elementData.GetElement();
		}
		else
		{
			m_element = m_activeElement.GetComponent<Element>();
		}
		
		if (m_element == null)
			return false;

		if (m_parentEffect != null)
		{
		    m_effect = m_parentEffect.Clone() as MonsterElementalEffect;
		}
		
        // With no effect available from a parent, builds a limited-duration elemental effect from
        // the element's settings. Its starting duration is one hit's worth (m_fDurationPerHit),
        // and it holds a nested ActiveElementResult bound to the element's game object.
        if (m_effect == null)
        {
			m_effect = new MonsterElementalEffect();
			m_effect.GenId();
			m_effect.Initialize();
			m_effect.DurType = MonsterEffect.DurationType.DT_LIMITED;
			m_effect.m_eElementType = m_element.m_elementType;
			m_effect.m_fMaxDuration = m_element.m_fMaxDuration;
			m_effect.m_fDurationPerHit = m_element.m_fDurationPerHit;
			m_effect.Duration = m_element.m_fDurationPerHit;
			
			ActiveElementResult ear = new ActiveElementResult();
			ear.ActiveElement = m_element.gameObject;
			m_effect.AddResult(ear);
		}

		EffectEventData pData = a_participant.GetDataByType<EffectEventData>();
		if (pData == null)
			return false;

		// ElementData can only turn animations off here, never back on.
		if (!elementData.PlayAnimations())
		{
			m_bPlayAnimations = false;
		}
		
		m_elementDeathData = elementData;

		m_effectOwner = pData.GetOwner();
		
		m_target = pData.GetTarget();
		// Unity null checks also treat destroyed objects as missing.
		if (!m_target || !m_effectOwner)
		{
			return false;
		}
			
		m_targetTransform = m_target.transform;
		m_targetCacheBehavior = m_target.GetComponentInChildren<DataCacheBehavior>();
		// The handler is only registered when the element has building impact FX. UndoResult
		// checks the same condition before unregistering, so the two stay paired.
		if (m_targetCacheBehavior && m_element.m_buildingImpactFx != null)
		{
			m_targetCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_ON_ATTACK, OnAttack);		
		}			
		// Combo and turret buildings get a random entry from m_buildingFx. Random.Range with ints
		// excludes the maximum, so 3 entries give index 0, 1 or 2, and an empty list plays
		// nothing. HQ buildings use m_multiTileFx, and other actor types get no looping visual.
		if (m_bPlayAnimations && m_targetCacheBehavior != null && m_targetCacheBehavior.ActorData != null)
		{
			if (m_targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_ComboBuilding || 
				m_targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_TurretBuilding)
			{
				if (m_element.m_buildingFx.Count > 0)
				{
					int iIndex = Random.Range(0, m_element.m_buildingFx.Count);
					PlayAnimationEffects(m_element.m_buildingFx[iIndex]);
				}
			}
			else if (m_targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_HQBuilding)
			{
				PlayAnimationEffects(m_element.m_multiTileFx);
			}
		}

		// The impact plays once on application, whatever the animation flag says.
		PlayImpact();
		return true;
	}
	
	public override bool UndoResult()
	{
		// Unregisters under the same condition RunResult used to register, then ramps the visual
		// out if animations are on.
		if (m_targetCacheBehavior && m_targetCacheBehavior.EventMgr != null && m_element != null && m_element.m_buildingImpactFx != null)
		{
			m_targetCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_ON_ATTACK, OnAttack);
		}
		if (m_bPlayAnimations)
		{
			PlayRampOutAnimation();
		}
		m_targetTransform = null;
		return true;
	}
	
	public override void OnDeath(EventParticipant a_participant)
	{
		// Both fields are needed, because OnDeath can run after RunResult returned early without
		// setting them.
		if (!m_element || !m_targetCacheBehavior) return;
		
		// HQ buildings keep their own death action. Other targets get the element's death action,
		// together with the stored ElementData it will read.
		if (m_element.m_buildingDeathAction != null && m_targetCacheBehavior.ActorData.m_ActorType != ActorType.AT_HQBuilding)
		{
			a_participant.AddData(m_elementDeathData);
			m_targetCacheBehavior.DamageBehavior.ReplaceDeathAction(m_element.m_buildingDeathAction);
		}
		
		UndoResult();
		if (m_bPlayAnimations)   
			CleanUpVisual(null);  // need to clean this up right away because we are returning it to the pool here. 
	}
	
	protected virtual void PlayAnimationEffects(GameObject a_effectPrefab)
	{
		// Needs m_targetTransform, which RunResult sets before calling this. Without an Animation
		// component on the pooled object, the method stops before positioning, parenting or
		// starting the sound.
		if (m_element == null || !a_effectPrefab)
			return;
			
		m_visualEffect = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(a_effectPrefab);
		if (!m_visualEffect)
			return;
			
		m_effectAnimation = m_visualEffect.GetComponentInChildren<Animation>();
		if (m_effectAnimation == null)
		{
			return;
		}
		
		m_visualEffectTransform = m_visualEffect.transform;
	    // Placed at the target and parented to it so the visual follows the building.
	    m_visualEffectTransform.position = m_targetTransform.position;
		PoolManager.SetObjectParent(m_visualEffectTransform, m_targetTransform);
		PoolManager.RestartParticleSystems(m_visualEffect);

        // The ramp-up plays once, and a timer set to its clip length then starts the loop. For
        // example, a 0.8 s ramp-up crossfades into the loop after 0.8 s. Without a usable ramp-up
        // clip, the loop starts at once.
        if (!string.IsNullOrEmpty (m_element.m_sRampUpAnimation) && m_effectAnimation != null && m_effectAnimation[m_element.m_sRampUpAnimation] != null)
        {
            m_effectAnimation[m_element.m_sRampUpAnimation].wrapMode = WrapMode.Once;
            m_effectAnimation.Play(m_element.m_sRampUpAnimation);
            TimerWheel.sm_Instance.AddTimer(m_effectAnimation[m_element.m_sRampUpAnimation].clip.length, false, false, PlayLoopAnimation);
        }
        else
        {
            PlayLoopAnimation();
        }

		// play the looping sound (make sure to stop the looping sound in this effect)
		AudioManager.Instance().Play(m_target, m_element.m_sounds.m_loopingEffect.m_soundGroup, m_element.m_sounds.m_loopingEffect.m_soundBank);
	}
	
    protected virtual void PlayLoopAnimation()
	{
		// Crossfades only when the loop clip exists on this Animation. Otherwise the ramp-up just
		// ends.
		if (string.IsNullOrEmpty (m_element.m_sLoopAnimation) || m_effectAnimation == null)
			return;
		
		if (m_effectAnimation[m_element.m_sLoopAnimation] == null)
			return;
		
		m_effectAnimation.CrossFade(m_element.m_sLoopAnimation);
	}

    /// <summary>
    /// Adapter so the TimerWheel callback signature can reach the parameterless loop starter.
    /// </summary>
    protected virtual void PlayLoopAnimation(TimerWheel.Timer a_timer)
    {
        PlayLoopAnimation ();
    }

    // play the ramp out and kill the looping animation (usually on result undo, unless we clean up the visual effect instead)
	protected virtual void PlayRampOutAnimation()
	{
		if (m_effectAnimation == null)
		{
			CleanUpVisual(null);
			return;
		}
		
		// Stops the looping sound that PlayAnimationEffects started on the same target and group.
		AudioManager.Instance().Stop(m_target, m_element.m_sounds.m_loopingEffect.m_soundGroup);
		
		// A ramp-out is only used when something is playing and the clip exists. CleanUpVisual
		// then fires after the clip length. Otherwise the animation is only stopped here.
		if (!string.IsNullOrEmpty (m_element.m_sRampOutAnimation) && m_effectAnimation != null && m_effectAnimation.isPlaying && m_effectAnimation[m_element.m_sRampOutAnimation] != null)
		{
			m_effectAnimation[m_element.m_sRampOutAnimation].wrapMode = WrapMode.Once;
			m_effectAnimation.CrossFade(m_element.m_sRampOutAnimation);
			TimerWheel.sm_Instance.AddTimer(m_effectAnimation[m_element.m_sRampOutAnimation].clip.length, false, false, CleanUpVisual);
		}
		else if (m_effectAnimation != null)
		{
			m_effectAnimation.Stop();
		}
	}
	
	// clean up and recycle the visual effect
    protected virtual void CleanUpVisual(TimerWheel.Timer a_timer)
	{
		if (m_visualEffect)
		{
			// The object is unparented before going back to the pool, so it is no longer attached
			// to the target.
			m_visualEffect.transform.parent = null;
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_visualEffect);
			m_visualEffect = null;    
		}
		// The transform reference is cleared even when there was no visual to return.
		m_visualEffectTransform = null;
	}
	
	// the target attacked, so show the impact FX on the building
    protected virtual void OnAttack(EventParticipant a_participant, Events a_event)
	{
		if (m_element == null)
			return;
			
		PlayImpact();
	}

	protected void PlayImpact()
	{
		GameObject impact = null;
		
		// HQ targets with multi-tile impact FX use those, and any other target uses the building
		// impact FX. The impact sound plays even when neither prefab exists.
		if (m_targetCacheBehavior != null && m_targetCacheBehavior.ActorData != null && m_targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_HQBuilding && m_element.m_multiTileImpactFx != null)
		{
			impact = MonsterClient.Instance.PoolManager.RequestObject(m_element.m_multiTileImpactFx);
		}
		else if (m_element.m_buildingImpactFx != null)
		{
			impact = MonsterClient.Instance.PoolManager.RequestObject(m_element.m_buildingImpactFx);
		}
		
		AudioManager.Instance().Play(m_target, m_element.m_sounds.m_impact.m_soundGroup, m_element.m_sounds.m_impact.m_soundBank);
		
		if (impact == null)
			return;
			
		impact.transform.position = m_target.transform.position;
		PoolManager.SetObjectParent(impact.transform, m_target.transform);
		PoolManager.RestartParticleSystems(impact);
		// The spawned impact returns to the pool after the element's m_impactFxLifetime.
		new PoolManager.TimedReturnObject(impact, m_element.m_impactFxLifetime);
	}
}
