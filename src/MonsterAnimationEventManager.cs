/*
 * Animation event manager for monsters that finds the Animator in the object's children, either at
 * Start or, if none exists yet, once a skin is attached. The event participant it builds carries
 * the owner, this manager, and the current target and invoked ability read from the
 * DataCacheBehavior.
 */
using UnityEngine;
using System;

[Serializable]
public class MonsterAnimationEventManager : AnimationEventManager
{
    private DataCacheBehavior m_dataCacheBehavior = null;
    private EventManager m_eventManager = null;
	
	public MonsterAnimationEventManager()
	{
	}

	// Properties
	
	public DataCacheBehavior DataCacheBehavior
	{
		get { return m_dataCacheBehavior; }
	}

	// Public methods
	
	public override void Start()
	{
		base.Start();
		
		if (!m_animator)
		{
			m_animator = gameObject.GetComponentInChildren<Animator>();
		}
		
		m_eventManager = gameObject.GetComponent<EventManager>();
		if (!m_eventManager)
		{
			Platform.Logging.Logger.LogWarning(
				"AnimationEvents",
				string.Format("Expected EventManager not found on {0}", gameObject.name));
			// A missing EventManager or DataCacheBehavior stops Start before RegisterForEvents. A
			// missing EventManager also leaves m_dataCacheBehavior null, so GetParticipant adds no
			// target or ability.
			return;
		}

		m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
		if (!m_dataCacheBehavior)
		{
			Platform.Logging.Logger.LogWarning(
				"AnimationEvents",
				string.Format("Expected DataCacheBehavior not found on {0}", gameObject.name));
			return;
		}

		RegisterForEvents();
	}

	// Protected methods

	protected override EventParticipant GetParticipant()
	{
		EventParticipant participant = new EventParticipant();
		MonsterAnimationEventData data = new MonsterAnimationEventData();
		data.Owner = gameObject;
		data.AnimationEventManager = this;
		if (m_dataCacheBehavior)
		{
			if (m_dataCacheBehavior.AcquireTargetBehavior)
			{
				data.Target = m_dataCacheBehavior.AcquireTargetBehavior.TargetObject;
			}

			if (m_dataCacheBehavior.AbilityBehavior && m_dataCacheBehavior.AbilityBehavior.IsInvokingAbility)
			{
				data.AbilityInstance = m_dataCacheBehavior.AbilityBehavior.CurrentInvokedAbility;
			}
		}
		participant.AddData(data);
		return participant;
	}

    protected virtual void RegisterForEvents()
	{
		// The skin event is only needed when no Animator was found at Start.
		if (!m_animator)
		{
			m_eventManager.RegisterForEvent(
				Events.EVENT_ON_SKIN_ATTACHED, new EventManager.EventHandler(OnSkinAttached));
		}
	}
	
	protected virtual void OnSkinAttached(EventParticipant a_participant, Events a_event)
	{
		if (!m_animator)
		{
			m_animator = gameObject.GetComponentInChildren<Animator>();
		}

		if (!m_animator)
		{
			Platform.Logging.Logger.LogWarning(
				"AnimationEvents",
				string.Format("No Animator found on {0}", gameObject.name));
		}
		// The handler is unregistered whether or not an Animator turned up, so it runs once.
		m_eventManager.UnregisterEvent(
			Events.EVENT_ON_SKIN_ATTACHED, new EventManager.EventHandler(OnSkinAttached));
	}
}
