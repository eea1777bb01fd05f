/*
 * Postpones an ability's cooldown: when its action completes, a TimerWheel timer for the
 * template's delay is armed instead of the cooldown starting at once. The cooldown begins when
 * that timer fires or, sooner, when one of the template's cooldown events arrives carrying a
 * different ability id. Invoking the ability again before then kills the pending timer and clears
 * the cooldown flag.
 */
using UnityEngine;


public class DelayedAbilityInstance : AbilityInstance
{
	// Using a delayed cooldown implementation for now, but if this gets used for any of
	// our main mechanics, we may want to override OnInvoke and implement the cooldown
	// when the invoke wheeel goes.

	protected float m_fCooldownDelay;
	protected DelayedAbilityTemplate m_delayedAbilityTemplate;
	/// <summary>
	/// Zero means no delay timer is pending.
	/// </summary>
	protected int m_iTimerId;
	/// <summary>
	/// True only while a delay timer is pending; OnAbilityEvent ignores events otherwise.
	/// </summary>
	protected bool m_bDelayedCooldown;


	public DelayedAbilityInstance()
	{
	}

	public DelayedAbilityInstance(AbilityTemplate a_abilityTemplate, GameObject a_source, AbilityBehavior a_parentBehavior, SerializedList a_logicList)
								: base(a_abilityTemplate, a_source, a_parentBehavior, a_logicList)
	{
		m_delayedAbilityTemplate = (DelayedAbilityTemplate)a_abilityTemplate;
	}

	/// <summary>
	/// Replaces the base completion instead of calling it: it arms the delay, clears the invoked
	/// flag, notifies the completion callback and drops the action context.
	/// </summary>
	protected override void ActionComplete(GameActionContext a_pContext, bool a_bWasStopped = false)
	{
		// Delay the cooldown
		StartDelayedCooldown();

		// Invoke wheel is done
		m_bInvoked = false;

		if (m_actionComplete != null)
		{
			m_actionComplete(this, a_pContext);
		}
		m_actionContext = null;
	}

	public override bool CanInvoke()
	{
		// Refuses while cooling down, while already invoked, or while disabled.
		if (m_bIsOnCooldown || m_bInvoked || !Enabled)
		{
			return false;
		}

		return true;
	}

	public override void Cleanup()
	{
		base.Cleanup();

		UnregisterEvents();
	}

	public override void Initialize()
	{
		base.Initialize();

		if (m_delayedAbilityTemplate == null || m_parentBehavior == null)
		{
			return;
		}

		m_fCooldownDelay = m_delayedAbilityTemplate.m_fCooldownDelay;

		RegisterForEvents();
	}

	public override bool Invoke(params CommandActionData[] a_extraData)
	{
		if (base.Invoke(a_extraData))
		{
			// A successful invoke during the delay cancels the pending cooldown; a new delay is
			// armed at the next completion.
			m_bIsOnCooldown = false;
			ResetDelayedCooldownTimer();
			return true;
		}

		return false;
	}

	protected override void RegisterForEvents()
	{
		if (m_parentBehavior == null)
		{
			return;
		}

		EventManager eventManager = m_parentBehavior.gameObject.GetComponentInChildren<EventManager>();
		if (eventManager && m_delayedAbilityTemplate != null && m_delayedAbilityTemplate.m_CoolDownEvents != null && m_delayedAbilityTemplate.m_CoolDownEvents.Count > 0)
		{
			foreach (Events e in m_delayedAbilityTemplate.m_CoolDownEvents)
			{
				eventManager.RegisterForEvent(e, new EventManager.EventHandler(OnAbilityEvent));
			}
		}
	}

	protected override void UnregisterEvents()
	{
		if (m_parentBehavior == null)
		{
			return;
		}

		EventManager eventManager = m_parentBehavior.gameObject.GetComponentInChildren<EventManager>();
		if (eventManager && m_delayedAbilityTemplate != null && m_delayedAbilityTemplate.m_CoolDownEvents != null && m_delayedAbilityTemplate.m_CoolDownEvents.Count > 0)
		{
			foreach (Events e in m_delayedAbilityTemplate.m_CoolDownEvents)
			{
				eventManager.UnregisterEvent(e, new EventManager.EventHandler(OnAbilityEvent));
			}
		}
	}

	protected void OnAbilityEvent(EventParticipant a_participant, Events a_event)
	{
		if (!m_bDelayedCooldown)
		{
			return;
		}

		AbilityData aData = a_participant.GetDataByType<AbilityData>();
		// Events tagged with this ability's own id never cut the delay short.
		if (aData != null && aData.GetAbilityId() == m_delayedAbilityTemplate.m_iAbilityId)
		{
			// Don't cool down if the ability that triggered the event is this ability
			return;
		}

		ResetDelayedCooldownTimer();

		// Start cooldown as soon as this ability event happens instead of waiting for the delay
		OnCooldownDelayComplete(null);
	}

	/// <summary>
	/// Called by the timer or directly with null; clears the timer state before starting the
	/// cooldown.
	/// </summary>
	protected void OnCooldownDelayComplete(TimerWheel.Timer a_timer)
	{
		m_bIsOnCooldown = true;
		m_iTimerId = 0;
		m_bDelayedCooldown = false;

		StartCoolDown(0f);
	}

	/// <summary>
	/// Only a positive delay arms a timer, and an older one is killed first so just one is pending.
	/// With a delay of 2 and completion at time t, the cooldown starts at t + 2 unless a cooldown
	/// event arrives earlier.
	/// </summary>
	protected void StartDelayedCooldown()
	{
		if (m_fCooldownDelay > 0.0f)
		{
			if (m_iTimerId > 0)
			{
				ResetDelayedCooldownTimer();
			}

			m_iTimerId = TimerWheel.sm_Instance.AddTimer(m_fCooldownDelay, false, false, new TimerWheel.TimerDelegate(OnCooldownDelayComplete), null, false);
			m_bDelayedCooldown = true;
		}
	}

	protected void ResetDelayedCooldownTimer()
	{
		if (m_iTimerId > 0)
		{
			TimerWheel.sm_Instance.KillTimer(m_iTimerId);
			m_iTimerId = 0;
			m_bDelayedCooldown = false;
		}
	}
}
