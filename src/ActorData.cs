using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// An actor's running stats: type, health, attack, speed, agility, defense, the status counters
/// (stun, confuse, invulnerable...), its ExtendedActorData and its damage modifiers. Built from
/// ActorDataTemplate.
/// </summary>
public class ActorData : BehaviorInstance
{
	public ActorType m_ActorType = ActorType.AT_Undefined;

	/// <summary>
	/// Current health; IsDead once it reaches zero.
	/// </summary>
	public float m_currentHealth = 1.0f;

	private float m_maxHealth = 1.0f;
	private float m_baseAttack = 1.0f;
	private float m_attackModifier = 0.0f;
	private float m_baseAgility = 100.0f;
	private float m_agilityModifier = 0.0f;
	private float m_baseDefense = 0.0f;
	private float m_defenseModifier = 0.0f;
	private float m_baseMaxHealth = 1.0f;

	private float m_healthRegenTickRate = 2.0f;
	private float m_healthRegenPercent = 0.0f;
	private float m_nextRegenTime = 0.0f;

	private int m_invulnerableCount = 0;
	private int m_confuseCount = 0;
	private int m_reflectProjectilesCount = 0;
	private int m_immuneToKnockbackCount = 0;
	private List<GameObject> m_stunSources = new List<GameObject>();

	private List<ExtendedActorData> m_extendedData = new List<ExtendedActorData>();
	private List<DamageModifier> m_damageModifiers = new List<DamageModifier>();

	public override void InitBehavior(BehaviorTemplate a_template)
	{
		base.InitBehavior(a_template);

		ActorDataTemplate template = a_template as ActorDataTemplate;
		if (template == null)
		{
			return;
		}

		m_ActorType = template.m_ActorType;
		m_baseMaxHealth = template.m_BaseHealth;
		m_maxHealth = template.m_BaseHealth;
		m_currentHealth = m_maxHealth;
		m_baseAttack = template.m_BaseAttack;
		m_baseAgility = template.m_BaseAgility;
		m_baseDefense = template.m_baseDefense;
		BaseSpeedValue = template.m_BaseSpeed;
		m_healthRegenTickRate = template.m_HealthRegenTickRate;
		m_healthRegenPercent = template.m_BaseHealthRegenPercent;

		// Each actor gets its own copies: the template's entries are shared by every instance of
		// the prefab.
		m_extendedData.Clear();
		MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		foreach (ExtendedActorData data in template.m_ExtendedActorData)
		{
			if (data != null)
			{
				AddData((ExtendedActorData)clone.Invoke(data, null));
			}
		}

		m_damageModifiers.Clear();
		foreach (DamageModifier modifier in template.m_DamageModifiers)
		{
			if (modifier != null)
			{
				m_damageModifiers.Add(modifier);
			}
		}
	}

	/// <summary>
	/// An actor that enters the world (again, when pooled) starts alive at full health.
	/// </summary>
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		m_currentHealth = m_maxHealth;
		m_nextRegenTime = Time.time + m_healthRegenTickRate;
	}

	protected void Update()
	{
		if (IsDead || m_healthRegenPercent <= 0.0f || m_healthRegenTickRate <= 0.0f || Time.time < m_nextRegenTime)
		{
			return;
		}
		m_nextRegenTime = Time.time + m_healthRegenTickRate;
		m_currentHealth = Mathf.Min(m_maxHealth, m_currentHealth + m_maxHealth * m_healthRegenPercent / 100.0f);
		OnHealthChanged();
	}

	// Type -------------------------------------------------------------------------------------

	public bool IsMonster { get { return m_ActorType == ActorType.AT_Monster; } }
	public bool IsSoldier { get { return m_ActorType == ActorType.AT_Enemy_Soldier; } }
	public bool IsGoliath { get { return m_ActorType == ActorType.AT_Enemy_Goliath; } }
	public bool IsArmored { get { return m_ActorType == ActorType.AT_Enemy_Armored; } }
	public bool IsFlying { get { return m_ActorType == ActorType.AT_Enemy_Flying; } }
	public bool IsComboBuilding { get { return m_ActorType == ActorType.AT_ComboBuilding; } }
	public bool IsTurretBuilding { get { return m_ActorType == ActorType.AT_TurretBuilding; } }
	public bool IsFodderBuilding { get { return m_ActorType == ActorType.AT_FodderBuilding; } }
	public bool IsFodderHealthBuilding { get { return m_ActorType == ActorType.AT_FodderHealthBuilding; } }

	// Health -----------------------------------------------------------------------------------

	public float Health
	{
		get { return m_currentHealth; }
		set { m_currentHealth = Mathf.Clamp(value, 0.0f, m_maxHealth); OnHealthChanged(); }
	}

	/// <summary>
	/// Setting it keeps the current health within the new maximum.
	/// </summary>
	public float MaxHealth
	{
		get { return m_maxHealth; }
		set
		{
			m_maxHealth = value;
			if (m_currentHealth > m_maxHealth)
			{
				m_currentHealth = m_maxHealth;
			}
		}
	}

	public bool IsDead
	{
		get { return m_currentHealth <= 0.0f; }
	}

	private bool m_bAttackable = true;

	/// <summary>
	/// Alive actors that are not invulnerable, and not set unattackable, can be chosen as targets.
	/// </summary>
	public bool IsAttackable
	{
		get { return m_bAttackable && !IsDead && !IsInvulnerable; }
		set { m_bAttackable = value; }
	}

	public float GetHealthRatio()
	{
		return m_maxHealth > 0.0f ? m_currentHealth / m_maxHealth : 0.0f;
	}

	/// <summary>
	/// How much of a_damage this actor would lose: none while invulnerable (unless the damage
	/// ignores that), never more than its health.
	/// </summary>
	public float DamageAmountToBeReceived(float a_damage, bool a_bIgnoreInvulnerable)
	{
		if (IsDead || (IsInvulnerable && !a_bIgnoreInvulnerable))
		{
			return 0.0f;
		}
		return Mathf.Clamp(a_damage, 0.0f, m_currentHealth);
	}

	/// <summary>
	/// Takes a_damage from the health; the death itself (events, actions) is DamageBehavior's.
	/// a_bIsHeal is kept for the callers and not used: healing goes through Health.
	/// </summary>
	public void DecrementHealth(GameObject a_attacker, bool a_bIsHeal, float a_damage, bool a_bIgnoreInvulnerable)
	{
		m_currentHealth -= DamageAmountToBeReceived(a_damage, a_bIgnoreInvulnerable);
		OnHealthChanged();
	}

	/// <summary>
	/// A monster's health change reaches the HUD's health bars and the objectives that watch it.
	/// </summary>
	private void OnHealthChanged()
	{
		if (!IsMonster || !MonoSingleton<BaseClient>.HasInstance)
		{
			return;
		}
		if (MonsterClient.Instance.MonsterActorView != null)
		{
			MonsterClient.Instance.MonsterActorView.OnMonsterHealthUpdate(gameObject, GetHealthRatio());
		}
		if (MonsterClient.Instance.ObjectiveTracker != null)
		{
			MonsterClient.Instance.ObjectiveTracker.OnMonsterHealthUpdated(gameObject, GetHealthRatio());
		}
	}

	public void KillObject()
	{
		m_currentHealth = 0.0f;
	}

	/// <summary>
	/// Back to full health with no status effects, for an actor about to be used again.
	/// </summary>
	public void Reset()
	{
		m_currentHealth = m_maxHealth;
		m_invulnerableCount = 0;
		m_confuseCount = 0;
		m_reflectProjectilesCount = 0;
		m_immuneToKnockbackCount = 0;
		m_stunSources.Clear();
		ModifySpeedValue = 0.0f;
		OnHealthChanged();
	}

	// Stats ------------------------------------------------------------------------------------

	public float BaseAttackValue
	{
		get { return m_baseAttack; }
		set { m_baseAttack = value; }
	}

	public float TotalAttackValue
	{
		get { return m_baseAttack + m_attackModifier; }
	}

	public float BaseAgilityValue
	{
		get { return m_baseAgility; }
		set { m_baseAgility = value; }
	}

	public float TotalAgility
	{
		get { return m_baseAgility + m_agilityModifier; }
	}

	public float BaseDefenseValue
	{
		get { return m_baseDefense; }
		set { m_baseDefense = value; }
	}

	public float BaseSpeedValue { get; set; }

	/// <summary>
	/// Added to BaseSpeedValue by boosts and slows.
	/// </summary>
	public float ModifySpeedValue { get; set; }

	public float MovementDistancePerSecond
	{
		get { return Mathf.Max(0.0f, BaseSpeedValue + ModifySpeedValue); }
	}

	public float GetBaseStat(ActorStats a_stat)
	{
		switch (a_stat)
		{
			case ActorStats.Attack: return m_baseAttack;
			case ActorStats.MaxHealth: return m_baseMaxHealth;
			case ActorStats.Speed: return BaseSpeedValue;
			case ActorStats.Agility: return m_baseAgility;
			case ActorStats.Defense: return m_baseDefense;
		}
		return 0.0f;
	}

	/// <summary>
	/// Adds a_value (negative to lower) to the stat on top of its base.
	/// </summary>
	public void AdjustStat(ActorStats a_stat, float a_value)
	{
		switch (a_stat)
		{
			case ActorStats.Attack: m_attackModifier += a_value; break;
			case ActorStats.MaxHealth: MaxHealth = m_maxHealth + a_value; break;
			case ActorStats.Speed: ModifySpeedValue += a_value; break;
			case ActorStats.Agility: m_agilityModifier += a_value; break;
			case ActorStats.Defense: m_defenseModifier += a_value; break;
		}
	}

	// Status -----------------------------------------------------------------------------------

	public bool IsInvulnerable { get { return m_invulnerableCount > 0; } }
	public bool IsConfused { get { return m_confuseCount > 0; } }
	public bool IsStunned { get { return m_stunSources.Count > 0; } }
	public bool IsReflectingProjectiles { get { return m_reflectProjectilesCount > 0; } }
	public bool IsImmuneToKnockback { get { return m_immuneToKnockbackCount > 0; } }
	public bool ImmuneToMines { get; set; }

	public void AddInvulnerable() { m_invulnerableCount++; }
	public void AddConfuse() { m_confuseCount++; }
	public void RemoveConfuse() { m_confuseCount = Math.Max(0, m_confuseCount - 1); }
	public void AddReflectProjectiles() { m_reflectProjectilesCount++; }
	public void RemoveReflectProjectiles() { m_reflectProjectilesCount = Math.Max(0, m_reflectProjectilesCount - 1); }
	public void AddImmuneToKnockback() { m_immuneToKnockbackCount++; }

	/// <summary>
	/// Stuns are counted per source, so each stun result removes only its own.
	/// </summary>
	public void AddStun(GameObject a_source) { m_stunSources.Add(a_source); }
	public void RemoveStun(GameObject a_source) { m_stunSources.Remove(a_source); }

	public bool ImmuneToElement(ElementType a_element)
	{
		foreach (ElementalImmunityData data in GetAllDataByType<ElementalImmunityData>())
		{
			if (data.m_immunityList.Contains(a_element))
			{
				return true;
			}
		}
		return false;
	}

	public bool ImmuneToVoltBlast()
	{
		foreach (ElementalImmunityData data in GetAllDataByType<ElementalImmunityData>())
		{
			if (data.m_bImmuneToVoltBlast)
			{
				return true;
			}
		}
		return false;
	}

	// Damage modifiers -------------------------------------------------------------------------

	public void AddDamageModifier(DamageModifier a_modifier)
	{
		if (a_modifier != null)
		{
			m_damageModifiers.Add(a_modifier);
		}
	}

	public void RemoveDamageModifier(DamageModifier a_modifier)
	{
		m_damageModifiers.Remove(a_modifier);
	}

	/// <summary>
	/// Runs every damage modifier of this (attacking) actor over a_damage; they may change the
	/// flags too.
	/// </summary>
	public void ApplyDamageModification(EventParticipant a_participant, ref float a_damage, ref DamageFlag a_eDamageFlags)
	{
		foreach (DamageModifier modifier in m_damageModifiers.ToArray())
		{
			modifier.ApplyModifier(a_participant, ref a_damage, this, ref a_eDamageFlags);
		}
	}

	/// <summary>
	/// As above, for an attack on a_target with no event behind it.
	/// </summary>
	public void ApplyDamageModification(GameObject a_target, ref float a_damage, ref DamageFlag a_eDamageFlags)
	{
		EffectEventData data = new EffectEventData();
		data.SetOwner(gameObject);
		data.SetTarget(a_target);
		EventParticipant participant = new EventParticipant();
		participant.AddData(data);
		ApplyDamageModification(participant, ref a_damage, ref a_eDamageFlags);
	}

	// Extended data ----------------------------------------------------------------------------

	public void AddData(ExtendedActorData a_data)
	{
		if (a_data != null)
		{
			m_extendedData.Add(a_data);
			a_data.Initialize(this);
		}
	}

	public void RemoveData(ExtendedActorData a_data)
	{
		m_extendedData.Remove(a_data);
	}

	public T GetDataByType<T>() where T : ExtendedActorData
	{
		foreach (ExtendedActorData data in m_extendedData)
		{
			T typed = data as T;
			if (typed != null)
			{
				return typed;
			}
		}
		return null;
	}

	public List<T> GetAllDataByType<T>() where T : ExtendedActorData
	{
		List<T> result = new List<T>();
		foreach (ExtendedActorData data in m_extendedData)
		{
			T typed = data as T;
			if (typed != null)
			{
				result.Add(typed);
			}
		}
		return result;
	}

	/// <summary>
	/// The T on a_object's ActorData, added when there is none yet; null without an ActorData.
	/// </summary>
	public static T GetRequiredDataByType<T>(GameObject a_object) where T : ExtendedActorData, new()
	{
		ActorData actorData = a_object != null ? a_object.GetComponentInChildren<ActorData>() : null;
		if (actorData == null)
		{
			return null;
		}
		T data = actorData.GetDataByType<T>();
		if (data == null)
		{
			data = new T();
			actorData.AddData(data);
		}
		return data;
	}
}
