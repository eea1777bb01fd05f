/*
 * Builds up a charge from the damage carried by chosen events and clears it when the ability's
 * action completes. Initialize copies the maximum charge and damage ratio from the
 * DamageChargedAbilityTemplate and subscribes OnAbilityEvent to the template's charge events on
 * the parent's EventManager, and Cleanup unsubscribes them. Charge never rises above the copied
 * maximum.
 */
using UnityEngine;


public class DamageChargedAbilityInstance : AbilityInstance
{
	protected DamageChargedAbilityTemplate m_chargedAbilityTemplate;
	/// <summary>
	/// Zero until Initialize copies it from the template, so PercentCharged depends on Initialize
	/// having run.
	/// </summary>
	protected float m_fMaxCharge;
	protected float m_fDamageRatio;

	public float m_fChargeLevel;


	public DamageChargedAbilityInstance()
	{
	}

	public DamageChargedAbilityInstance(AbilityTemplate a_abilityTemplate, GameObject a_source, AbilityBehavior a_parentBehavior, SerializedList a_logicList)
										: base(a_abilityTemplate, a_source, a_parentBehavior, a_logicList)
	{
		m_chargedAbilityTemplate = (DamageChargedAbilityTemplate)a_abilityTemplate;
	}

	public float ChargeLevel
	{
		get { return m_fChargeLevel; }
	}

	public float PercentCharged
	{
		// Fraction of the maximum; a charge of 125 with a maximum of 500 gives 0.25.
		get { return m_fChargeLevel / m_fMaxCharge; }
	}

	protected override void ActionComplete(GameActionContext a_pContext, bool a_bWasStopped = false)
	{
		// Charge is cleared before the base completion runs, so each completed action spends the
		// whole charge.
		ConsumeCharge();

		base.ActionComplete(a_pContext, a_bWasStopped);
	}

	public override void Cleanup()
	{
		base.Cleanup();

		UnregisterEvents();
	}

	public override void Initialize()
	{
		base.Initialize();

		// Returns before copying values or subscribing when no template or parent is set, leaving
		// the maximum and ratio at zero.
		if (m_chargedAbilityTemplate == null || m_parentBehavior == null)
		{
			return;
		}

		m_fMaxCharge = m_chargedAbilityTemplate.m_MaxCharge;
		m_fDamageRatio = m_chargedAbilityTemplate.m_DamageToChargeRatio;

		RegisterForEvents();
	}

	protected override void RegisterForEvents()
	{
		if (m_parentBehavior == null)
		{
			return;
		}

		EventManager eventManager = m_parentBehavior.gameObject.GetComponentInChildren<EventManager>();

		if (eventManager && m_chargedAbilityTemplate != null && m_chargedAbilityTemplate.m_chargeEvents != null && m_chargedAbilityTemplate.m_chargeEvents.Count > 0)
		{
			foreach (Events e in m_chargedAbilityTemplate.m_chargeEvents)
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

		if (eventManager && m_chargedAbilityTemplate != null && m_chargedAbilityTemplate.m_chargeEvents != null && m_chargedAbilityTemplate.m_chargeEvents.Count > 0)
		{
			foreach (Events e in m_chargedAbilityTemplate.m_chargeEvents)
			{
				eventManager.UnregisterEvent(e, new EventManager.EventHandler(OnAbilityEvent));
			}
		}
	}

	/// <summary>
	/// Damage from the event's AttackData, scaled by the template ratio, becomes charge: 40 damage
	/// at 0.25 adds 10; events without AttackData add nothing.
	/// </summary>
	protected void OnAbilityEvent(EventParticipant a_participant, Events a_event)
	{
		AttackData aData = a_participant.GetDataByType<AttackData>();

		if (aData != null)
		{
			float fAmount = aData.GetDamage();
			IncrementCharge(fAmount * m_fDamageRatio);
		}
	}

	protected void ConsumeCharge()
	{
		m_fChargeLevel = 0;
	}

	/// <summary>
	/// Ignores non-positive amounts and calls made when already full; an overshoot is clamped, so
	/// adding 10 at 495 of 500 leaves 500.
	/// </summary>
	protected void IncrementCharge(float a_fCharge)
	{
		if (m_fChargeLevel >= m_fMaxCharge)
			return;

		if (a_fCharge <= 0f)
			return;

		m_fChargeLevel += a_fCharge;

		if(m_fChargeLevel > m_fMaxCharge)
		{
			m_fChargeLevel = m_fMaxCharge;	
		}
	}
}
