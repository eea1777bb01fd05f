/*
 * Attaches a pooled element object to its owner and, while the element is active, applies its
 * visuals, damage modifiers, stat effects, skin swap, area effect, sounds and spread listeners,
 * then undoes them on deactivation. OnAddToWorld requests the element from the pool, builds the
 * reusable elemental effect through SetUpElementEffect and registers for death and abilities-init
 * events. ActivateElement starts a countdown that Update decrements until DeactivateElement runs.
 * Ids of applied effects are stored in m_effectIdList so that deactivation can remove them from
 * the owner or from child caches. Spread events on the owner feed OnSpreadEvent, which hands
 * building targets to SpreadToTarget to receive a clone of the prepared effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A saved effect prefab plus the id of the owner transform it attaches to; an empty id, or one the
/// owner cache cannot resolve, falls back to the owner's own transform.
/// </summary>
[Serializable]
public class ElementVisualEffect
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_effectObject;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_fTransformId = string.Empty;
}

/// <summary>
/// Saved configuration read by ElementBehavior through m_pTemplate.
/// </summary>
public class ElementBehaviorTemplate : BehaviorTemplate
{
	public override string BehaviorName()
	{
		return "ElementBehavior";
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_Element;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ApplyDamageModifierResult.ApplyDamageType m_applyType;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<Events> m_elementSpreadEvents = new List<Events>();
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bSwapSkin = true;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ElementVisualEffect> m_VisualEffects = new List<ElementVisualEffect>();
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_DamageModifiers = new SerializedList(typeof(DamageModifier));
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SpecificSoundGroup m_soundInfo = new SpecificSoundGroup();
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AreaEffects m_elementAOE = new AreaEffects();
}

public class ElementBehavior : BehaviorInstance
{
	/// <summary>
	/// Names of element prefabs seen by any instance during the current level, shared across all
	/// instances. Only the first instance per name requests the precache prefab. The name is
	/// recorded even when there is no precache prefab. OnLevelWasLoaded empties the list.
	/// </summary>
	public static LinkedList<string> sm_precachedElements = new LinkedList<string>();

	/// <summary>
	/// Remaining active time in seconds, counted down by Update and zero after expiry or death.
	/// </summary>
	public float Duration
	{
		get
		{
			return m_fActiveDuration;
		}
	}

	public Element Element
	{
		get
		{
			return m_element;
		}
		set
		{
			m_element = value;
		}
	}

	public GameObject ElementObject
	{
		get
		{
			return m_elementObject;
		}
		set
		{
			m_elementObject = value;
		}
	}

	public ElementType ElementType
	{
		get
		{
			if (!m_element)
			{
				return ElementType.ELEMENT_NONE;
			}
			return m_element.ElementType;
		}
	}

	public bool IsActive
	{
		get
		{
			return m_bActive;
		}
	}

	public ElementBehaviorTemplate Template
	{
		get
		{
			return m_elementBehTemplate;
		}
	}

	/// <summary>
	/// Counts down only while positive. If the element's Duration is 0, the behavior stays active
	/// until death or removal. Example: Duration 5 at a 0.02 s frame time expires after 250 frames.
	/// </summary>
	protected void Update()
	{
		if (m_bActive && m_fActiveDuration > 0.0f)
		{
			m_fActiveDuration -= Time.deltaTime;
			if (m_fActiveDuration <= 0.0f)
			{
				DeactivateElement();
				// Clamps the overshoot, so that Duration never reports a negative remainder.
				m_fActiveDuration = 0.0f;
			}
		}
	}

	protected void OnLevelWasLoaded()
	{
		sm_precachedElements.Clear();
	}

	/// <summary>
	/// Returns early when the template is not an ElementBehaviorTemplate or has no element prefab,
	/// and then skips effect setup and event registration. A null m_pTemplate still reaches
	/// SetUpElementEffect, which returns at once because m_element is null.
	/// </summary>
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		m_ownerCache = gameObject.GetComponent<DataCacheBehavior>();
		if (m_pTemplate != null)
		{
			m_elementBehTemplate = m_pTemplate as ElementBehaviorTemplate;
			if (!m_elementBehTemplate)
			{
				return;
			}
			if (m_elementBehTemplate.m_Element)
			{
				m_elementObject = MonsterClient.Instance.PoolManager.RequestObject(m_elementBehTemplate.m_Element);
				if (m_elementObject)
				{
					m_element = m_elementObject.GetComponent<Element>();
					// Parents the pooled element under the owner.
					PoolManager.SetObjectParent(m_elementObject.transform, gameObject.transform);

					if (!sm_precachedElements.Contains(m_elementBehTemplate.m_Element.name))
					{
						sm_precachedElements.AddLast(m_elementBehTemplate.m_Element.name);

						if (m_element != null && m_element.m_precachePrefab != null)
						{
							GameObject precacheObject = MonsterClient.Instance.PoolManager.RequestObject(m_element.m_precachePrefab);
							if (precacheObject != null)
							{
								PoolManager.SetObjectParent(precacheObject.transform, gameObject.transform);
							}
						}
					}
				}
			}
			else
			{
				return;
			}
		}
		SetUpElementEffect();
		if (m_ownerCache && m_ownerCache.EventMgr)
		{
			m_ownerCache.EventMgr.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
			m_ownerCache.EventMgr.RegisterForEvent(Events.EVENT_ON_ABILITIES_INIT, OnAbilitiesInit);
			
			// Without an AbilityBehavior on the owner, the handler is called directly so that
			// Element.Initialize still runs.
			if (!gameObject.GetComponent<AbilityBehavior>())
			{
				OnAbilitiesInit(null, Events.EVENT_ON_ABILITIES_INIT);
			}
		}
	}

	public override void OnRemoveFromWorld()
	{
		// Deactivation runs before m_ownerCache is cleared, because it reads the owner cache to
		// remove effects, the area effect and the skin.
		if (m_bActive)
		{
			DeactivateElement();
		}
		if (m_ownerCache && m_ownerCache.EventMgr)
		{
			m_ownerCache.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
			m_ownerCache.EventMgr.UnregisterEvent(Events.EVENT_ON_ABILITIES_INIT, OnAbilitiesInit);
		}
		if (m_elementObject && MonsterClient.Instance && MonsterClient.Instance.PoolManager != null)
		{
			MonsterClient.Instance.PoolManager.ReturnObject(m_elementObject);
		}
		m_ownerCache = null;
		// Drops the death handlers that AddChildObject registered on each child.
		foreach (DataCacheBehavior child in m_childObjects)
		{
			if (child && child.EventMgr)
			{
				child.EventMgr.UnregisterEvent(Events.EVENT_DEATH, new EventManager.EventHandler(OnChildObjectDeath));
			}
		}
		m_childObjects.Clear();
		base.OnRemoveFromWorld();
	}

	/// <summary>
	/// Ids of constant effects applied on activation to the owner or its children;
	/// DeactivateElement removes each one and then clears the list.
	/// </summary>
	protected List<int> m_effectIdList = new List<int>();

	protected bool m_bActive;
	protected float m_fActiveDuration;

	/// <summary>
	/// Prepared once in SetUpElementEffect and cloned for each spread target.
	/// </summary>
	protected MonsterElementalEffect m_elementEffect;
	/// <summary>
	/// Set only for VoltElement elements; it is a non-stacking effect lasting the chain immune
	/// time.
	/// </summary>
	protected MonsterElementalEffect m_voltEffect;
	protected ActiveElementResult m_elementResult;
	protected List<GameObject> m_elementVisuals = new List<GameObject>();
	protected GameObject m_elementObject;

	protected Element m_element;
	protected ElementBehaviorTemplate m_elementBehTemplate;
	protected DataCacheBehavior m_ownerCache;
	/// <summary>
	/// Extra caches that receive the same damage modifiers as the owner.
	/// </summary>
	protected List<DataCacheBehavior> m_childObjects = new List<DataCacheBehavior>();

	/// <summary>
	/// Returns false without a template or element. When already active it changes nothing and
	/// returns true; RefreshElement is what resets the timer. The timer and the active flag are set
	/// only after all effects are applied.
	/// </summary>
	public virtual bool ActivateElement()
	{
		if (m_elementBehTemplate == null || m_element == null)
			return false;

		if (!m_bActive)
		{
			m_element.LastApplicationTime = Time.timeSinceLevelLoad;

			if (m_elementBehTemplate.m_VisualEffects.Count > 0)
			{
				foreach (ElementVisualEffect visualEffect in m_elementBehTemplate.m_VisualEffects)
				{
					if (visualEffect == null || !visualEffect.m_effectObject)
						continue;

					GameObject visual = MonsterClient.Instance.PoolManager.RequestObject(visualEffect.m_effectObject, null, null, false, false);
					if (visual)
					{
						Transform atachedTransform = null;
						if (m_ownerCache && !string.IsNullOrEmpty(visualEffect.m_fTransformId))
						{
							atachedTransform = m_ownerCache.GetTransform(visualEffect.m_fTransformId);
						}
						if (!atachedTransform)
						{
							atachedTransform = gameObject.transform;
						}
						PoolManager.SetObjectParent(visual.transform, atachedTransform);
						visual.transform.position = atachedTransform.position;
						m_elementVisuals.Add(visual);
						if (m_ownerCache)
						{
							m_ownerCache.AddAttachedObject(visual);
						}
					}
				}
			}

			// Applies one modifier effect to the owner and one to each current child; children
			// added later get theirs in AddChildObject.
			ApplyDamageModifiers(m_ownerCache);
			foreach (DataCacheBehavior child in m_childObjects)
			{
				ApplyDamageModifiers(child);
			}

			ApplyAffectStats();

			if (m_elementBehTemplate && m_elementBehTemplate.m_bSwapSkin && m_ownerCache && m_ownerCache.SkinBhvr)
			{
				m_ownerCache.SkinBhvr.OnElementalBegin(m_element.Duration);
			}

			if (m_element.ApplyAoeDebuff)
			{
				ApplyElementalAoe();
			}

			PlayElementSounds();

			RegisterForEvents();

			// OnSpreadEvent compares against this time, so spread chains that began before this
			// activation are ignored.
			m_element.LastApplicationTime = Time.timeSinceLevelLoad;
			m_fActiveDuration = m_element.Duration;
			m_bActive = true;
			EventManager.NotifyEvent(gameObject, Events.EVENT_ON_ELEMENT_ACTIVATE);
		}
		return m_bActive;
	}

	/// <summary>
	/// Wraps the template's modifier list in a constant-duration effect, records its id, and
	/// applies it to the given cache with this object as owner. An owner with two children yields
	/// three ids.
	/// </summary>
	protected void ApplyDamageModifiers(DataCacheBehavior a_objectCache)
	{
		if (a_objectCache && a_objectCache.EffectBehavior && m_elementBehTemplate && m_elementBehTemplate.m_DamageModifiers.Count > 0)
		{
			MonsterEffect modifierEffect = new MonsterEffect();
			modifierEffect.DurType = MonsterEffect.DurationType.DT_CONSTANT;
			ApplyDamageModifierResult modifierResult = new ApplyDamageModifierResult();
			modifierResult.m_DamageModifiers = m_elementBehTemplate.m_DamageModifiers;
			modifierResult.m_applyType = m_elementBehTemplate.m_applyType;
			modifierResult.m_ignoreUndo = false;
			modifierEffect.AddResult(modifierResult);
			modifierEffect.GenId(false);
			modifierEffect.Initialize();

			m_effectIdList.Add(modifierEffect.EffectId);

			EventParticipant eventData = new EventParticipant();
			EffectEventData eData = new EffectEventData();
			eData.SetOwner(gameObject);
			eData.SetTarget(a_objectCache.gameObject);
			eData.SetEffect(modifierEffect);
			eventData.AddData(eData);
			a_objectCache.EffectBehavior.ApplyEffect(eventData, modifierEffect, true);
		}
	}

	/// <summary>
	/// Builds one constant effect per AffectStatResult on the element and applies it to the owner
	/// itself, since owner and target are both this object.
	/// </summary>
	protected void ApplyAffectStats()
	{
		if (m_ownerCache && m_ownerCache.EffectBehavior && m_element && m_element.m_affectStats.Count > 0)
		{
			foreach (AffectStatResult result in m_element.m_affectStats)
			{
				MonsterEffect modifierEffect = new MonsterEffect();
				modifierEffect.DurType = MonsterEffect.DurationType.DT_CONSTANT;
				modifierEffect.AddResult(result);
				modifierEffect.GenId(false);
				modifierEffect.Initialize();

				m_effectIdList.Add(modifierEffect.EffectId);

				EventParticipant eventData = new EventParticipant();
				EffectEventData eData = new EffectEventData();
				eData.SetOwner(gameObject);
				eData.SetTarget(gameObject);
				eData.SetEffect(modifierEffect);
				eventData.AddData(eData);

				m_ownerCache.EffectBehavior.ApplyEffect(eventData, modifierEffect, true);
			}
		}
	}

	protected void ApplyElementalAoe()
	{
		if (Template && Template.m_elementAOE != null && Template.m_elementAOE.IsValid && m_ownerCache && m_ownerCache.ApplyAreaEffectsBehavior)
		{
			m_ownerCache.ApplyAreaEffectsBehavior.CreateAreaEffect(Template.m_elementAOE);
		}
	}

	/// <summary>
	/// Does not check m_bActive, so the callers guard it. The flag is cleared and the deactivate
	/// event sent before cleanup, and spread events are unregistered last.
	/// </summary>
	public virtual void DeactivateElement()
	{
		m_bActive = false;
		EventManager.NotifyEvent(gameObject, Events.EVENT_ON_ELEMENT_DEACTIVATE);
		// Visuals are returned and the list cleared only when the pool manager exists; otherwise
		// the list is kept.
		if (m_elementVisuals.Count > 0 && MonsterClient.Instance && MonsterClient.Instance.PoolManager != null)
		{
			foreach (GameObject visual in m_elementVisuals)
			{
				MonsterClient.Instance.PoolManager.ReturnObject(visual);
			}
			m_elementVisuals.Clear();
		}
		if (m_effectIdList.Count > 0)
		{
			foreach (int effectId in m_effectIdList)
			{
				// Each id is removed from the owner if it is there; otherwise it is removed from
				// the first child whose EffectBehavior has it.
				if (m_ownerCache.EffectBehavior && m_ownerCache.EffectBehavior.HasEffect(effectId))
				{
					m_ownerCache.EffectBehavior.RemoveEffect(effectId);
				}
				else
				{
					foreach (DataCacheBehavior dcb in m_childObjects)
					{
						if (dcb.EffectBehavior && dcb.EffectBehavior.HasEffect(effectId))
						{
							dcb.EffectBehavior.RemoveEffect(effectId);
							break;
						}
					}
				}
			}
			m_effectIdList.Clear();
		}
		if (m_ownerCache && Template && Template.m_elementAOE != null && Template.m_elementAOE.IsValid && m_ownerCache.ApplyAreaEffectsBehavior)
		{
			m_ownerCache.ApplyAreaEffectsBehavior.DestroyAreaEffect(Template.m_elementAOE);
		}
		if (m_elementBehTemplate != null && m_elementBehTemplate.m_bSwapSkin && m_ownerCache && m_ownerCache.SkinBhvr)
		{
			m_ownerCache.SkinBhvr.OnElementalEnd();
		}
		UnregisterEvents();
	}

	/// <summary>
	/// Template and m_elementBehTemplate refer to the same object.
	/// </summary>
	protected void PlayElementSounds()
	{
		if (m_elementBehTemplate != null)
		{
			AudioManager.Instance().Play(gameObject, Template.m_soundInfo.m_soundGroup, m_elementBehTemplate.m_soundInfo.m_soundBank);
		}
	}

	/// <summary>
	/// Only when active: resets the remaining time to the element's Duration and restarts the skin
	/// by ending and then beginning it. Applied effects are left as they are.
	/// </summary>
	public virtual void RefreshElement()
	{
		if (m_bActive)
		{
			m_fActiveDuration = m_element.Duration;
			if (m_elementBehTemplate && m_elementBehTemplate.m_bSwapSkin && m_ownerCache && m_ownerCache.SkinBhvr)
			{
				m_ownerCache.SkinBhvr.OnElementalEnd();
				m_ownerCache.SkinBhvr.OnElementalBegin(m_fActiveDuration);
			}
			EventManager.NotifyEvent(gameObject, Events.EVENT_ON_ELEMENT_REFRESH);
		}
	}

	/// <summary>
	/// Builds the limited-duration elemental effect that SpreadToTarget clones. It starts at one
	/// hit's duration and carries the element's max and per-hit durations.
	/// </summary>
	protected void SetUpElementEffect()
	{
		if (m_element == null)
			return;

		m_elementEffect = new MonsterElementalEffect();
		m_elementEffect.GenId(false);
		m_elementEffect.Initialize();
		m_elementEffect.DurType = MonsterEffect.DurationType.DT_LIMITED;
		m_elementEffect.m_eElementType = m_element.m_elementType;
		m_elementEffect.m_fMaxDuration = m_element.m_fMaxDuration;
		m_elementEffect.m_fDurationPerHit = m_element.m_fDurationPerHit;
		m_elementEffect.Duration = m_element.m_fDurationPerHit;

		// Fire and ice get an ActiveElementResult and volt gets a VoltElementResult. For any other
		// type m_elementResult keeps its previous value, which is null on the first call, and that
		// value is still passed to AddResult.
		switch (m_element.m_elementType)
		{
			case ElementType.ELEMENT_FIRE:
			case ElementType.ELEMENT_ICE:
				{
					m_elementResult = new ActiveElementResult();
				}
				break;
			case ElementType.ELEMENT_VOLT:
				{
					SetUpVolt();
				}
				break;
		}

		m_elementEffect.AddResult(m_elementResult);

		// Adds the element's target area effect as an extra result on each spread clone.
		if (m_element.ApplyBuildingDebuff)
		{
			ApplyAoeResult applyAoeResult = new ApplyAoeResult();
			applyAoeResult.m_AreaEffect = m_element.m_targetAreaEffect;
			m_elementEffect.AddResult(applyAoeResult);
		}
	}

	/// <summary>
	/// Also builds m_voltEffect, but only when the element really is a VoltElement; its duration
	/// and max both equal the chain immune time.
	/// </summary>
	protected void SetUpVolt()
	{
		m_elementResult = new VoltElementResult();
		VoltElement volt = m_element as VoltElement;
		if (volt != null)
		{
			m_voltEffect = new MonsterElementalEffect();
			m_voltEffect.StackType = MonsterEffect.StackingType.STACKING_NONE;
			m_voltEffect.DurType = MonsterEffect.DurationType.DT_LIMITED;
			m_voltEffect.m_eElementType = m_elementEffect.m_eElementType;
			m_voltEffect.m_fMaxDuration = volt.m_fChainImmuneTime;
			m_voltEffect.Duration = volt.m_fChainImmuneTime;
			m_voltEffect.Initialize();

			m_voltEffect.GenId(false);
		}
	}

	/// <summary>
	/// Returns silently on a null target, a missing element or effect, a target without cache,
	/// actor data or EffectBehavior, or a target immune to this element type. Otherwise it applies
	/// a clone of the prepared effect, with this object as owner and the optional ability data and
	/// chain attached.
	/// </summary>
	public void SpreadToTarget(GameObject a_targetObject, AbilityData a_abilityData = null, List<MonsterEffect> a_effectChain = null)
	{
		if (a_targetObject && m_element && m_elementEffect != null)
		{
			DataCacheBehavior targetCache = a_targetObject.GetComponent<DataCacheBehavior>();
			if (!targetCache || !targetCache.ActorData || !targetCache.EffectBehavior)
			{
				return;
			}
			if (targetCache.ActorData.ImmuneToElement(m_element.m_elementType))
			{
				return;
			}
			EventParticipant eventData = new EventParticipant();
			if (a_abilityData != null)
			{
				eventData.AddData(a_abilityData);
			}
			MonsterElementalEffect effectClone = (MonsterElementalEffect)m_elementEffect.Clone();
			EffectEventData effectEvData = new EffectEventData();
			effectEvData.SetOwner(gameObject);
			effectEvData.SetTarget(a_targetObject);
			if (a_effectChain != null)
			{
				effectEvData.SetChain(a_effectChain);
			}
			effectEvData.SetEffect(effectClone);
			eventData.AddData(effectEvData);

			ElementData elementData = new ElementData();
			elementData.SetElement(m_element);
			// Element data starts with an application count of 0 and animations enabled.
			elementData.SetApplicationCount(0);
			elementData.SetPlayAnimations(true);
			eventData.AddData(elementData);

			// Turret buildings also get a malfunction result on their clone only.
			if (targetCache.ActorData.m_ActorType == ActorType.AT_TurretBuilding)
			{
				MalfunctionResult malfunction = new MalfunctionResult();
				malfunction.Initialize(effectClone);
				effectClone.AddResult(malfunction);
			}

			targetCache.EffectBehavior.ApplyEffect(eventData, effectClone);

			// Checked after the main clone is applied; the volt clone gets a fresh id and is
			// applied only when the target has no volt elemental effect.
			if (m_voltEffect != null && !targetCache.EffectBehavior.HasElementalEffect(ElementType.ELEMENT_VOLT))
			{
				MonsterElementalEffect voltClone = (MonsterElementalEffect)m_voltEffect.Clone();
				voltClone.GenId(true);
				targetCache.EffectBehavior.ApplyEffect(eventData, voltClone);
			}
		}
	}

	protected virtual void RegisterForEvents()
	{
		if (m_elementBehTemplate && m_ownerCache && m_ownerCache.EventMgr && m_elementBehTemplate.m_elementSpreadEvents.Count > 0)
		{
			foreach (Events evt in m_elementBehTemplate.m_elementSpreadEvents)
			{
				m_ownerCache.EventMgr.RegisterForEvent(evt, OnSpreadEvent);
			}
		}
	}

	protected virtual void UnregisterEvents()
	{
		if (m_elementBehTemplate && m_ownerCache && m_ownerCache.EventMgr && m_elementBehTemplate.m_elementSpreadEvents.Count > 0)
		{
			foreach (Events evt in m_elementBehTemplate.m_elementSpreadEvents)
			{
				m_ownerCache.EventMgr.UnregisterEvent(evt, OnSpreadEvent);
			}
		}
	}

	/// <summary>
	/// The participant may be null, as when OnAddToWorld calls this directly.
	/// </summary>
	protected void OnAbilitiesInit(EventParticipant a_participant, Events a_event)
	{
		if (m_element != null)
		{
			m_element.Initialize(gameObject);
		}
	}

	/// <summary>
	/// The target and chain come from EffectEventData; otherwise they come from EffectResultData
	/// with an empty chain. Example: the element was applied at 10.0 and the chain began at 8.0, so
	/// 10 &gt; 8 and the event is ignored; a chain that began at 12.0 spreads. With no chain, the
	/// current time is used.
	/// </summary>
	protected void OnSpreadEvent(EventParticipant a_participant, Events a_event)
	{
		if (a_participant != null)
		{
			GameObject target = null;
			List<MonsterEffect> effectChain = null;
			EffectEventData effectEvent = a_participant.GetDataByType<EffectEventData>();
			if (effectEvent != null)
			{
				effectChain = effectEvent.GetChain();
				target = effectEvent.GetTarget();
			}
			else
			{
				EffectResultData resultEvent = a_participant.GetDataByType<EffectResultData>();
				if (resultEvent != null)
				{
					target = resultEvent.GetTarget();
					effectChain = new List<MonsterEffect>();
				}
			}
			if (!target)
				return;

			float minTime = Time.timeSinceLevelLoad;
			if (effectChain != null && effectChain.Count > 0)
			{
				minTime = effectChain[0].ApplicationTime;
			}

			if (m_element.LastApplicationTime > minTime)
			{
				return;
			}

			// Only objects tagged as buildings receive the spread.
			if (!target.CompareTag(Constants.TAG_BUILDING))
			{
				return;
			}

			AbilityData abilityData = a_participant.GetDataByType<AbilityData>();
			SpreadToTarget(target, abilityData, effectChain);
		}
	}

	protected void OnDeath(EventParticipant a_participant, Events a_event)
	{
		if (m_bActive)
		{
			// Zeroing first keeps Duration at 0 after death.
			m_fActiveDuration = 0.0f;
			DeactivateElement();
		}
	}

	/// <summary>
	/// Ignores null and duplicate children. a_child.EventMgr is used without a check. An active
	/// element applies its modifiers to the new child at once, so it matches the owner.
	/// </summary>
	public void AddChildObject(DataCacheBehavior a_child)
	{
		if (a_child == null)
		{
			return;
		}
		if (!m_childObjects.Contains(a_child))
		{
			m_childObjects.Add(a_child);
			a_child.EventMgr.RegisterForEvent(Events.EVENT_DEATH, OnChildObjectDeath);
			if (m_bActive)
			{
				ApplyDamageModifiers(a_child);
			}
		}
	}

	/// <summary>
	/// Only drops the child from the list; OnChildObjectDeath unregisters the death handler.
	/// </summary>
	public void RemoveChildObject(DataCacheBehavior a_child)
	{
		if (a_child == null)
		{
			return;
		}
		m_childObjects.Remove(a_child);
	}

	/// <summary>
	/// The dying object is taken from DeathData's source; a null source is ignored.
	/// </summary>
	protected void OnChildObjectDeath(EventParticipant a_participant, Events a_event)
	{
		DeathData deathData = a_participant.GetDataByType<DeathData>();
		GameObject source = deathData.GetSource();
		if (source == null)
		{
			return;
		}
		DataCacheBehavior cache = source.GetComponent<DataCacheBehavior>();
		if (cache)
		{
			RemoveChildObject(cache);
			cache.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnChildObjectDeath);
		}
	}
}
