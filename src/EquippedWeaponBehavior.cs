using UnityEngine;

/// <summary>
/// Equipped weapon behavior component that handles the visual display and controlling the equipped
/// version of a weapon.
/// </summary>
public class EquippedWeaponBehavior : BehaviorInstance
{
	protected DataCacheBehavior m_dataCacheBehavior = null;
	protected GameObject m_weaponObject = null;
	protected EquippedWeaponBehaviorTemplate m_wepBehTemplate = null;

	/// <summary>
	/// Neither controller field is assigned here; swaps go through the animation behavior instead.
	/// </summary>
	protected RuntimeAnimatorController m_normalController = null;
	protected AnimatorOverrideController m_weaponController = null;

	/// <summary>
	/// Copied from the template, though nothing here reads it.
	/// </summary>
	protected string m_sWeaponAnimLayerName = string.Empty;
	protected float m_fShiftDelay = 0.2f;

	public bool HasWeapon { get { return m_weaponObject != null; } }
	public GameObject Weapon { get { return m_weaponObject; } }

	/// <summary>
	/// Called by core object when this behavior is added to world. We want to grab the data caches and setup our
	/// callbacks.
	/// </summary>
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();

		// A direct cast throws on a template of another type rather than yielding null.
		m_wepBehTemplate = (EquippedWeaponBehaviorTemplate)m_pTemplate;
		if(m_wepBehTemplate != null)
		{
			m_sWeaponAnimLayerName = m_wepBehTemplate.m_sWeaponAnimLayerName;
			m_fShiftDelay = m_wepBehTemplate.m_fLayerShiftDelay;

			m_dataCacheBehavior = gameObject.GetComponentInChildren<DataCacheBehavior>();
			if(m_dataCacheBehavior)
			{
				if(m_dataCacheBehavior.EventMgr)
				{
					m_dataCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_ON_WEAPON_GRAB, OnWeaponGrab);
					m_dataCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_ON_WEAPON_BREAK, OnWeaponBreak);
					m_dataCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_ON_WEAPON_THROW, OnWeaponThrow);
					m_dataCacheBehavior.EventMgr.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
				}
			}
		}
	}

	/// <summary>
	/// Called by core object when this behavior is removed from the world. Last chance to clear out any callback or listeners.
	/// </summary>
	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();

		// Dropped without restoring the animation controller, so removal while holding a weapon
		// leaves the weapon controller in place.
		m_weaponObject = null;

		if(m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
		{
			m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_ON_WEAPON_GRAB, OnWeaponGrab);
			m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_ON_WEAPON_BREAK, OnWeaponBreak);
			m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_ON_WEAPON_THROW, OnWeaponThrow);
			m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
		}
	}

	/// <summary>
	/// Allows the behavior to know when it is re-enabled by the pool manager
	/// </summary>
	public void OnEnable()
	{
		// Pooled objects rerun setup on every enable, so register and unregister must stay paired
		// to avoid duplicate handlers.
		OnAddToWorld();
	}

	/// <summary>
	/// Allows the behavior to know when it is going to be disabled by the pool manager, so it can remove itself
	/// from the event system
	/// </summary>
	public void OnDisable()
	{
		OnRemoveFromWorld();
	}

	/// <summary>
	/// Public point so objects can break/remove a weapon
	/// </summary>
	public void BreakWeapon()
	{
		// Does nothing when no weapon is held, so a death with empty hands is harmless.
		if(m_weaponObject)
		{
			WeaponBehavior wepBehavior = m_weaponObject.GetComponent<WeaponBehavior>();
			if(wepBehavior)
			{
				wepBehavior.OnWeaponBreak();
			}
		}
	}

	/// <summary>
	/// Callback on the OnWeaponGrab event. It sets the current weapon that the object is holding for visual
	/// and behavior interface.
	/// </summary>
	/// <param name="a_participant">A_participant.</param>
	/// <param name="a_event">A_event.</param>
	protected void OnWeaponGrab(EventParticipant a_participant, Events a_event)
	{
		// Assumes the grab event carries WeaponData; a missing one throws here.
		WeaponData wepData = a_participant.GetDataByType<WeaponData>();
		m_weaponObject = wepData.Weapon;

		SetWeaponController();
	}

	/// <summary>
	/// Callback for the OnWeaponThrow event. Clears out the weapon from this actor as it is now 'thrown'
	/// </summary>
	/// <param name="a_participant">A_participant.</param>
	/// <param name="a_event">A_event.</param>
	protected void OnWeaponThrow(EventParticipant a_participant, Events a_event)
	{
		// Throw restores at once, while break waits for the shift delay below.
		SetOriginalController();
		m_weaponObject = null;
	}

	/// <summary>
	/// Callback for the OnWeaponBreak event. Clears out the weapon from this actor as it is now 'thrown'.
	/// </summary>
	/// <param name="a_participant">A_participant.</param>
	/// <param name="a_event">A_event.</param>
	protected void OnWeaponBreak(EventParticipant a_participant, Events a_event)
	{
		// Zero or negative delay restores the controller immediately instead of scheduling a
		// timer.
		if(m_fShiftDelay <= 0)
			OnDelayTimerEnd(null);
		else
			TimerWheel.sm_Instance.AddTimer(m_fShiftDelay, false, false, OnDelayTimerEnd);

		// Cleared right away even though the controller restore may still be pending.
		m_weaponObject = null;
	}

	protected void OnDelayTimerEnd(TimerWheel.Timer a_timer)
	{
		SetOriginalController();
	}

	/// <summary>
	/// Does the work to set the current animation controller so that more weapon appopriate animations will fire.
	/// </summary>
	protected void SetWeaponController()
	{
		if(m_wepBehTemplate.m_WeaponController)
		{
			// The 0.2 blend time is fixed here and does not use m_fShiftDelay.
			m_dataCacheBehavior.AnimationBehavior.SwapController(m_wepBehTemplate.m_WeaponController, 0.2f);
		}
	}

	/// <summary>
	/// Restores the original animation controller so the object does not play weapon animation anymore.
	/// </summary>
	protected void SetOriginalController()
	{
		// Restore only happens when a weapon controller exists, mirroring the swap so the two stay
		// balanced.
		if(m_wepBehTemplate.m_WeaponController)
		{
			m_dataCacheBehavior.AnimationBehavior.RestoreController();
		}
	}

	/// <summary>
	/// If our parent owner dies, break the weapon.
	/// </summary>
	/// <param name="a_participant"></param>
	/// <param name="a_event"></param>
	protected void OnDeath(EventParticipant a_participant, Events a_event)
	{
		BreakWeapon();
	}
}
