/*
 * Extends the weapon behavior to act as a shield. When it is given an owner, it adds a directional
 * damage modifier to the owner's damage resolver, can turn on projectile reflection, and spawns
 * pooled visuals at an attach node. Damage reported back through the modifier lowers weapon
 * health, and as health falls past each visual's break percentage, that visual goes back to the
 * pool. On removal it expires the modifier, turns reflection off and returns the remaining visuals
 * before the base class finishes. OnAddToWorld must run before an owner is set, because OnSetOwner
 * reads the shield template without a null check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShieldBehavior : WeaponBehavior
{
	protected ShieldBehaviorTemplate m_shieldBehTemplate = null;
	protected DirectionalShieldDamageModifier m_shieldModifier = null;
	/// <summary>
	/// Hash of the template's consume parameter; zero means none was configured, and all animator
	/// flag setting is skipped.
	/// </summary>
	protected int m_iAnimatorParameterId = 0;
	/// <summary>
	/// Runtime copies of the template's visual entries, each pointing at a spawned instance;
	/// entries are dropped as their visuals break.
	/// </summary>
	protected List<ShieldVisualData> m_visualData = new List<ShieldVisualData>();

	public override GameObject Owner
	{
		set
		{
			m_owner = value;
			OnSetOwner();	
		}

		get { return m_owner; }
	}

	/// <summary>
	/// Applies damage. If an impact point is given and the template has an impact visual, it also
	/// spawns that visual there for m_fImpactVisualLifetime before the pool takes it back.
	/// </summary>
	public void DecrementHealth(float a_fAmount, bool a_bUpdateModifier, Vector3? m_vImpactPoint)
	{
		DecrementHealth(a_fAmount, a_bUpdateModifier);
		if(m_vImpactPoint != null)
		{
			if(m_shieldBehTemplate && m_shieldBehTemplate.m_ImpactVisual)
			{
				GameObject visObj = MonsterClient.Instance.PoolManager.RequestObject(m_shieldBehTemplate.m_ImpactVisual);
				if(visObj)
				{
					Transform visXform = visObj.transform;
					visXform.position = m_vImpactPoint.Value;
					if(m_shieldBehTemplate.m_bAttachImpactToParent)
					{
						// Parenting to the owner makes the impact effect follow the owner after it
						// spawns.
						visXform.parent = Owner.transform;
					}
					PoolManager.RestartParticleSystems(visObj);
					new PoolManager.TimedReturnObject(visObj, m_shieldBehTemplate.m_fImpactVisualLifetime);
				}
			}
		}
	}

	/// <summary>
	/// Indestructible shields and non-positive amounts are ignored outright, so neither health nor
	/// visuals change.
	/// </summary>
	public override void DecrementHealth(float a_fAmount, bool a_bUpdateModifier = true)
	{
		if((a_fAmount <= 0) ||
			m_shieldBehTemplate.m_bIndestructible)
			return;

		base.DecrementHealth(a_fAmount, a_bUpdateModifier);

		// OnShieldDamage passes false, so the modifier's HP is only updated here when the damage
		// came from somewhere other than the modifier itself.
		if(a_bUpdateModifier && m_shieldModifier != null)
		{
			m_shieldModifier.m_shieldHP = m_fWeaponHealth;
		}

		// At zero health the base call has already broken the weapon, and OnWeaponRemove has
		// returned every visual, so no per-visual pass is needed.
		if(m_fWeaponHealth > 0f)
		{// If we are still alive then handle any visual shut off
			// Example: 30 health left of a 60 HP shield gives 50, so every visual with a break
			// percentage of 50 or more is returned.
			float fCurPercent = (m_fWeaponHealth / m_shieldBehTemplate.m_fShieldHP) * 100;
			// Removals are collected and applied after the loop, because a List cannot be changed
			// while it is being enumerated.
			List<ShieldVisualData> removeList = new List<ShieldVisualData>();
			foreach(ShieldVisualData data in m_visualData)
			{
				if(data != null && (data.m_fBreakPercentage >= fCurPercent))
				{
					if(data.m_ShieldVisual)
					{
						MonsterClient.Instance.PoolManager.ReturnObject(data.m_ShieldVisual);
						data.m_ShieldVisual = null;
						removeList.Add(data);
					}
				}
			}

			foreach(ShieldVisualData visData in removeList)
			{
				m_visualData.Remove(visData);
			}
		}
	}

	/// <summary>
	/// Redirects to shield template for some data.
	/// </summary>
	public override void OnAddToWorld()
	{
		// The shield template is cached before base.OnAddToWorld, which calls the virtual
		// OnEnable.
		m_shieldBehTemplate = m_pTemplate as ShieldBehaviorTemplate;
		if(!string.IsNullOrEmpty(m_shieldBehTemplate.m_animatorConsumeParameter))
		{
			m_iAnimatorParameterId = Animator.StringToHash(m_shieldBehTemplate.m_animatorConsumeParameter);
		}

		base.OnAddToWorld();
	}

	public override void OnEnable()
	{
		// Drops any modifier reference left over from this object's earlier time in the world
		// before health is reset.
		m_shieldModifier = null;
		base.OnEnable();
	}

	/// <summary>
	/// Sets the consume flag true on each live visual's animator so the visual can play its
	/// shut-off; it does not return the visuals to the pool.
	/// </summary>
	public override void OnPreBreak()
	{
		if(m_iAnimatorParameterId != 0)
		{
			foreach(ShieldVisualData data in m_visualData)
			{
				if(data != null && data.m_ShieldVisual)
				{
					Animator anim = data.m_ShieldVisual.GetComponentInChildren<Animator>();
					if(anim)
					{// Set an animation parameter so that we can shutoff visual
						anim.SetBool(m_iAnimatorParameterId, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called by parent upon set up, we now need to register for modifier stuff.
	/// </summary>
	public override void OnSetOwner()
	{
		base.OnSetOwner();

		// Repeats the lookup the base method just made, so the cache is set even when the base
		// returns early.
		m_ownerCache = m_owner.GetComponentInChildren<DataCacheBehavior>();
		if(m_ownerCache)
		{
			if(m_ownerCache.DamageBehavior && m_ownerCache.DamageBehavior.DamageResolver != null)
			{
				// The modifier carries the shield's HP, block angle and indestructible flag. Its
				// callbacks, OnShieldDamage and OnShieldExpire, tie resolver damage and expiry
				// back to this weapon's health and break.
				m_shieldModifier = new DirectionalShieldDamageModifier();
				m_shieldModifier.m_shieldHP = m_shieldBehTemplate.m_fWeaponHealth;
				m_shieldModifier.m_shieldBlockingAngle = m_shieldBehTemplate.m_fShieldBlockAngle;
				m_shieldModifier.m_bIsIndestructible = m_shieldBehTemplate.m_bIndestructible;
				m_shieldModifier.OnDamage = OnShieldDamage;
				m_shieldModifier.OnExpire = OnShieldExpire;
				m_ownerCache.DamageBehavior.DamageResolver.AddModifier(m_shieldModifier);
			}

			// Reflection is switched on here and switched off again in OnWeaponRemove.
			if(m_shieldBehTemplate.m_bReflectProjectiles && m_ownerCache.ActorData)
			{
				m_ownerCache.ActorData.AddReflectProjectiles();
			}

			// Set up our visual if we've got one
			if(m_shieldBehTemplate.m_ShieldVisuals.Count > 0)
			{
				// Falls back to the owner's root transform when the node name is empty or the
				// lookup finds nothing.
				Transform xVisualAttachNode = null;
				if(!string.IsNullOrEmpty(m_shieldBehTemplate.m_visualAttachNode))
				{
					xVisualAttachNode = m_ownerCache.GetTransform(m_shieldBehTemplate.m_visualAttachNode);
				}

				if(xVisualAttachNode == null)
				{
					xVisualAttachNode = m_owner.transform;
				}

				foreach(ShieldVisualData visData in m_shieldBehTemplate.m_ShieldVisuals)
				{
					GameObject visObj = MonsterClient.Instance.PoolManager.RequestObject(visData.m_ShieldVisual, xVisualAttachNode);
					if(visObj)
					{
						if(m_iAnimatorParameterId != 0)
						{// If we're using an animator controlled flag to shut off visual at different intervals then we need to set this to false
							Animator scAnim = visObj.GetComponentInChildren<Animator>();
							if(scAnim)
							{
								scAnim.SetBool(m_iAnimatorParameterId, false);
							}
						}

						visObj.transform.position = xVisualAttachNode.position;
						// Each spawned visual gets its own data entry, so removing a broken one
						// leaves the template's list untouched.
						ShieldVisualData newData = new ShieldVisualData(visObj, visData.m_fBreakPercentage);
						newData.m_ShieldVisual = visObj;
						newData.m_fBreakPercentage = visData.m_fBreakPercentage;
						m_visualData.Add(newData);
						m_ownerCache.AddAttachedObject(visObj);
						PoolManager.RestartParticleSystems(visObj);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called on weapon break, remove visual, remove modifier, etc.
	/// </summary>
	public override void OnWeaponRemove()
	{
		// The modifier is marked expired and released once; on later calls the reference is
		// already null.
		if(!m_bWeaponRemoved && m_shieldModifier != null)
		{
			if(!m_shieldModifier.Expired)
			{
				m_shieldModifier.Expired = true;
			}

			m_shieldModifier = null;
		}

		if(m_shieldBehTemplate.m_bReflectProjectiles && m_ownerCache && m_ownerCache.ActorData)
		{
			m_ownerCache.ActorData.RemoveReflectProjectiles();
		}

		foreach(ShieldVisualData data in m_visualData)
		{
			if(data != null && data.m_ShieldVisual)
			{
				MonsterClient.Instance.PoolManager.ReturnObject(data.m_ShieldVisual);
				data.m_ShieldVisual = null;
			}
		}
		m_visualData.Clear();

		// The base call comes last because it returns this object to the pool, so the shield
		// cleanup has to happen first.
		base.OnWeaponRemove();
	}
}

/// <summary>
/// Pairs a visual prefab or spawned instance with the health percentage at or below which it is
/// removed; the default of 50 removes it at half health.
/// </summary>
[System.Serializable]
public class ShieldVisualData
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_ShieldVisual = null;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fBreakPercentage = 50f;

	public ShieldVisualData()
	{}

	public ShieldVisualData(GameObject a_visual, float a_fBreakPoint)
	{
		m_ShieldVisual = a_visual;
		m_fBreakPercentage = a_fBreakPoint;
	}
}
