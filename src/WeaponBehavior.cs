/*
 * Tracks a held weapon's health and lifetime on its owner. When an owner is set, it clones a
 * multiplying damage modifier onto the owner's actor data and listens for the owner's weapon-throw
 * event. Health dropping to zero, an expired shield modifier, a throw, or a hit at zero health all
 * end in OnWeaponRemove, which undoes the modifier, stops listening and returns the object to the
 * pool. OnEnable restores full health from the template and clears the removed flag so the object
 * can be reused.
 */
using UnityEngine;

public class WeaponBehavior : BehaviorInstance
{ 
	public float m_fWeaponHealth = 0;
	protected GameObject m_owner = null;
	protected DataCacheBehavior m_ownerCache = null;
	protected WeaponBehaviorTemplate m_wepBehTemplate = null;
	/// <summary>
	/// Set on the first removal so later break, throw or expiry calls do nothing; OnEnable clears
	/// it again.
	/// </summary>
	protected bool m_bWeaponRemoved = false;
	/// <summary>
	/// The clone actually added to the owner, kept so that exact instance can be removed later.
	/// </summary>
	protected DamageModifier m_modifierClone = null;
	protected FlatDamageModifier m_attackModifier = new FlatDamageModifier();

	#region Cache Mutators
	public virtual GameObject Owner
	{
		set
		{
			m_owner = value;
			OnSetOwner();	
		}

		get { return m_owner; }
	}
	#endregion

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		m_wepBehTemplate = m_pTemplate as WeaponBehaviorTemplate;

		// Example: the default multiplier of 2.0 makes the owner's modifier multiply damage by 2;
		// a value of 0 or less means no modifier is added.
		m_attackModifier.m_fAmount = m_wepBehTemplate.m_fWeaponStrengthBonusMultiplier;
		m_attackModifier.m_eOperator = DamageModifier.Operator.OP_MULTIPLY;

		OnEnable();
	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
	}

	public virtual void OnEnable()
	{
		if(m_wepBehTemplate)
		{
			m_fWeaponHealth = m_wepBehTemplate.m_fWeaponHealth;
		}

		m_bWeaponRemoved = false;
	}

	public void OnDisable()
	{
		m_owner = null;
		m_ownerCache = null;
	}

	public virtual void OnSetOwner()
	{
		if(!m_wepBehTemplate)
			return;

		m_ownerCache = m_owner.GetComponentInChildren<DataCacheBehavior>();
		
		if(m_ownerCache)
		{
			if(m_ownerCache.ActorData && m_attackModifier.m_fAmount > 0f)
			{
				m_modifierClone = m_attackModifier.Clone();
				m_ownerCache.ActorData.AddDamageModifier(m_modifierClone);
			}
			
			RegisterForEvents();
		}
	}

	protected void RegisterForEvents()
	{
		if(m_ownerCache && m_ownerCache.EventMgr)
		{
			m_ownerCache.EventMgr.RegisterForEvent(Events.EVENT_ON_WEAPON_THROW, OnWeaponThrow);
		}
	}

	protected void UnregisterEvents()
	{
		if(m_ownerCache && m_ownerCache.EventMgr)
		{
			m_ownerCache.EventMgr.UnregisterEvent(Events.EVENT_ON_WEAPON_THROW, OnWeaponThrow);
		}
	}

	public override void OnUpdateTransform()
	{
		// Pins the weapon to its parent's origin with no rotation.
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
	}

	public virtual void DecrementHealth(float m_fAmount, bool a_bUpdateModifier = true)
	{
		if(m_fAmount <= 0f)
			return;

		m_fWeaponHealth -= m_fAmount;

		// Example: 20 health hit for 20 leaves 0, which counts as broken.
		if(m_fWeaponHealth <= 0)
		{
			OnWeaponBreak();
		}
	}

	public virtual void OnPreBreak()
	{
	}

	public void OnShieldDamage(float a_fDamage)
	{
		DecrementHealth(a_fDamage, false);
	}

	public void OnShieldExpire()
	{
		OnWeaponBreak();
	}

	public void OnWeaponBreak()
	{
		// The break event goes to the owner before removal, so listeners such as
		// EquippedWeaponBehavior can restore the owner's animator controller.
		EventManager.NotifyEvent(m_owner, Events.EVENT_ON_WEAPON_BREAK, new EventData[0]);
		
		OnWeaponRemove();
	}
	
	public virtual void OnWeaponRemove()
	{
		if(m_bWeaponRemoved)
			return;

		m_bWeaponRemoved = true;

		if(m_ownerCache)
		{
			if(m_ownerCache.ActorData && m_attackModifier.m_fAmount > 0f)
			{
				m_ownerCache.ActorData.RemoveDamageModifier(m_modifierClone);
				m_modifierClone = null;
			}
			
			UnregisterEvents();
		}

		// Returning the object to the pool is the final step of removal.
		MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
	}

	public void OnWeaponThrow(EventParticipant a_participant, Events a_event)
	{
		OnWeaponRemove();
	}

	public void OnWeaponHit(EventParticipant a_participant, Events a_event)
	{
		if(a_participant == null)
			return;

		DamageData damageData = a_participant.GetDataByType<DamageData>();
		if(damageData != null)
		{
			// Hits whose target is a fodder building or an enemy soldier never break the weapon
			// here.
			GameObject attacker = damageData.GetTargetObject();
			if(attacker)
			{
				ActorData aData = attacker.GetComponentInChildren<ActorData>();
				if(aData)
				{
					if(aData.m_ActorType == ActorType.AT_FodderBuilding ||
						aData.m_ActorType == ActorType.AT_Enemy_Soldier)
						return;
				}
			}
		}
		
		AbilityData abilityData = a_participant.GetDataByType<AbilityData>();
		if(abilityData == null)
			return;
		
		AbilityInstance ability = abilityData.Instance;
		if(ability == null)
			return;

		// This handler only checks health; it does not subtract any damage itself.
		if(m_fWeaponHealth <= 0)
		{
			OnWeaponBreak();
		}
	}
	protected void UpdateShieldModifier() {}
}
