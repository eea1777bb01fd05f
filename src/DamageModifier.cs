/*
 * Adjusts a damage value and damage flags passed by reference, through one subclass per kind of
 * adjustment. ApplyModifier may spend the modifier's own state, such as remaining instances or
 * shield hit points. GetModifier gives a preview: most subclasses send it to the same computation,
 * but the count and directional-shield variants only read their state there. Setting Expired to
 * true calls the virtual OnExpired hook. The repairman and directional shields use that hook to
 * clean up effects and callbacks, and OnAdded lets the repairman shield show its effect once
 * Parent is set.
 */
using System;
using System.Collections;

using UnityEngine;

using Hashtable = System.Collections.Hashtable;

public abstract class DamageModifier
{
	protected uint m_modifierId;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public RequirementList m_requirementList = new RequirementList();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public Operator m_eOperator = Operator.OP_ADD;

	public enum Operator
	{
		OP_SET = 0,
		OP_ADD = 1,
		OP_MULTIPLY = 2,
	};

	/// <summary>
	/// Both constructors give each new instance an id from GameUtils.GetUniqueId. The field is
	/// still zero at this point, so the id is assigned on every construction, and clones get new
	/// ids too.
	/// </summary>
	public DamageModifier()
	{
		if (m_modifierId == 0)
		{
			m_modifierId = (uint)GameUtils.GetUniqueId();
		}
	}

	public DamageModifier(RequirementList a_requirementList, Operator a_eOperator)
	{
		if (m_modifierId == 0)
		{
			m_modifierId = (uint)GameUtils.GetUniqueId();
		}

		m_requirementList = a_requirementList;
		m_eOperator = a_eOperator;
	}

	public abstract DamageModifier Clone();

	public abstract void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag);
	public abstract void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag);

	private bool m_expired;

	public Requirement TestRequirement
	{
		get
		{
			return m_requirementList;
		}
	}

	/// <summary>
	/// Only a change of value is acted on. Setting true twice calls OnExpired once, and setting
	/// false and then true calls it again.
	/// </summary>
	public bool Expired
	{
		get
		{
			return m_expired;
		}
		set
		{
			if (value != m_expired)
			{
				m_expired = value;
				if (m_expired)
				{
					OnExpired();
				}
			}
		}
	}

	/// <summary>
	/// The repairman shield reads this object's transform and renderer, so Parent must be set
	/// before OnAdded or OnExpired runs on that subclass.
	/// </summary>
	public GameObject Parent
	{
		get;
		set;
	}

	public virtual void OnAdded()
	{
	}

	public virtual void OnExpired()
	{
	}

	/// <summary>
	/// Replaces a null list with an empty one before initializing it. The repairman shield's
	/// constructor passes null, so it depends on this step.
	/// </summary>
	public virtual void Initialize()
	{
		if (m_requirementList == null)
		{
			m_requirementList = new RequirementList();
		}

		m_requirementList.Initialize();
	}

	public virtual void DebugDumpModifier()
	{
		string output = string.Empty;

		foreach (Requirement requirement in m_requirementList.GetRequirements())
		{
			output = output + requirement.GetType().ToString() + ",";
		}
	}
}

[Serializable]
public class FlatDamageModifier : DamageModifier
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fAmount;

	public FlatDamageModifier()
	{
	}

	public FlatDamageModifier(RequirementList a_requirementList, float a_fAmount, Operator a_eOperator) :
		base(a_requirementList, a_eOperator)
	{
		m_fAmount = a_fAmount;
	}

	public override DamageModifier Clone()
	{
		return new FlatDamageModifier(m_requirementList, m_fAmount, m_eOperator);
	}

	/// <summary>
	/// Example with a value of 10 and an amount of 5: OP_ADD gives 15, OP_MULTIPLY gives 50 and
	/// OP_SET gives 5.
	/// </summary>
	public void ApplyModifier(ref float a_fValue)
	{
		switch (m_eOperator)
		{
		case Operator.OP_ADD:
			{
				a_fValue += m_fAmount;
				break;
			}
		case Operator.OP_MULTIPLY:
			{
				a_fValue *= m_fAmount;
				break;
			}
		case Operator.OP_SET:
			{
				a_fValue = m_fAmount;
				break;
			}
		}
	}

	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(ref a_fValue);
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(ref a_fValue);
	}

	public override void DebugDumpModifier()
	{
		string output = string.Empty;

		foreach (Requirement requirement in m_requirementList.GetRequirements())
		{
			output = output + requirement.GetType().ToString() + ",";
		}
	}
}

[Serializable]
public class FlatDamageModifierCount : FlatDamageModifier
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_instances;

	public FlatDamageModifierCount()
	{
	}

	public FlatDamageModifierCount(RequirementList a_requirementList, float a_amount, Operator a_operator, int a_instances) :
		base(a_requirementList, a_amount, a_operator)
	{
		m_instances = a_instances;
	}

	public override DamageModifier Clone()
	{
		return new FlatDamageModifierCount(m_requirementList, m_fAmount, m_eOperator, m_instances);
	}

	/// <summary>
	/// The post-decrement tests the old count. With 2 left, the first call applies and leaves 1;
	/// the second applies, leaves 0 and expires the modifier. A call at 0 applies nothing, drops
	/// the count to -1 and clamps it back to 0, and a count that starts negative expires on its
	/// first call without applying.
	/// </summary>
	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		if (m_instances-- > 0)
		{
			base.ApplyModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
		}

		if (m_instances <= 0)
		{
			Expired = true;
			m_instances = 0;
		}
	}

	/// <summary>
	/// Reads the count without lowering it, so a damage preview never uses up an instance.
	/// </summary>
	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		if (m_instances > 0)
		{
			base.GetModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
		}
	}
}

[Serializable]
public class RepairmanDamageShield : FlatDamageModifierCount
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_visualEffect;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_expiredEffect;

	private GameObject m_visualEffectInstance;

	/// <summary>
	/// One instance with OP_SET and an amount of 0: the first applied hit becomes 0 damage and
	/// expires the shield. Initialize replaces the null list.
	/// </summary>
	public RepairmanDamageShield()
		: base(null, 0.0f, Operator.OP_SET, 1)
	{
	}

	/// <summary>
	/// Copies only the effect prefabs; the default constructor restores the single instance, so a
	/// clone of a spent shield can block again.
	/// </summary>
	public override DamageModifier Clone()
	{
		return new RepairmanDamageShield { m_visualEffect = m_visualEffect, m_expiredEffect = m_expiredEffect };
	}

	/// <summary>
	/// Spawns the shield effect from the pool, attaches it at Parent's origin and restarts its
	/// particles. It then hides Parent's renderer so only the effect shows, and OnExpired undoes
	/// both steps.
	/// </summary>
	protected void ApplyVisualEffect()
	{
		// create visual effect instance
		if (m_visualEffect != null)
		{
			m_visualEffectInstance = MonsterClient.Instance.PoolManager.RequestObject(m_visualEffect, null, null, false, false);
			if (m_visualEffectInstance)
			{
				Transform trans = m_visualEffectInstance.transform;
				PoolManager.SetObjectParent(trans, Parent.transform);
				trans.localPosition = Vector3.zero;
				PoolManager.RestartParticleSystems(m_visualEffectInstance);
			}
		}

		// disable mesh renderer
		Renderer mesh = Parent.renderer;
		if (mesh != null)
		{
			mesh.enabled = false;
		}
	}

	public override void OnAdded()
	{
		base.OnAdded();

		ApplyVisualEffect();
	}

	/// <summary>
	/// Returns the shield effect to the pool only when the client and pool exist. It then spawns
	/// the expired effect at Parent's origin and shows Parent's renderer again.
	/// </summary>
	public override void OnExpired()
	{
		base.OnExpired();

		if (m_visualEffectInstance != null && MonsterClient.Instance != null && MonsterClient.Instance.PoolManager != null)
		{
			MonsterClient.Instance.PoolManager.ReturnObject(m_visualEffectInstance);
			m_visualEffectInstance = null;
		}

		GameObject exploderObj = MonsterClient.Instance.PoolManager.RequestObject(m_expiredEffect, Parent.transform, null, false, false);
		if (exploderObj)
		{
			Transform expTrans = exploderObj.transform;
			Transform parTrans = Parent.transform;
			PoolManager.SetObjectParent(expTrans, parTrans);
			expTrans.localPosition = Vector3.zero;
			PoolManager.RestartParticleSystems(exploderObj);
		}

		Renderer meshRender = Parent.renderer;
		if (meshRender != null)
		{
			meshRender.enabled = true;
		}
	}
}

[Serializable]
public class StatDamageModifier : DamageModifier
{
	public enum ModifierStat
	{
		MS_NONE = 0,
		MS_ATTACK
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ModifierStat m_eModifierStat;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fMultiplier = 1.0f;

	public StatDamageModifier()
	{
	}

	public StatDamageModifier(RequirementList a_requirementList, Operator a_eOperator, ModifierStat a_stat) :
		base(a_requirementList, a_eOperator)
	{
		m_eModifierStat = a_stat;
	}

	public override DamageModifier Clone()
	{
		return new StatDamageModifier(m_requirementList, m_eOperator, m_eModifierStat) { m_fMultiplier = m_fMultiplier };
	}

	/// <summary>
	/// Leaves the value unchanged for MS_NONE or a missing actor. The amount is the stat times the
	/// multiplier minus one: with attack 20 and multiplier 1.5 it is 10, so OP_ADD turns 30 into
	/// 40, OP_MULTIPLY gives 300 and OP_SET gives 10. The default multiplier of 1 gives an amount
	/// of 0.
	/// </summary>
	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		if (m_eModifierStat == ModifierStat.MS_NONE || !a_actorData)
		{
			return;
		}

		float stat = 0;
		switch (m_eModifierStat)
		{
		case ModifierStat.MS_ATTACK:
			{
				stat = a_actorData.BaseAttackValue;
				break;
			}
		}

		float modVal = stat * (m_fMultiplier - 1.0f);

		switch (m_eOperator)
		{
		case Operator.OP_ADD:
			{
				a_fValue += modVal;
				break;
			}
		case Operator.OP_MULTIPLY:
			{
				a_fValue *= modVal;
				break;
			}
		case Operator.OP_SET:
			{
				a_fValue = modVal;
				break;
			}
		}
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
	}
}

[Serializable]
public class StripDamageFlagModifier : DamageModifier
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public DamageFlag m_flags;

	public StripDamageFlagModifier()
	{
	}

	public StripDamageFlagModifier(RequirementList a_requirementList, DamageFlag a_flags, Operator a_eOperator) :
		base(a_requirementList, a_eOperator)
	{
		m_flags = a_flags;
	}

	public override DamageModifier Clone()
	{
		return new StripDamageFlagModifier(m_requirementList, m_flags, m_eOperator);
	}

	/// <summary>
	/// Clears each bit of m_flags from the incoming flags and leaves the value alone. With incoming
	/// A|B and m_flags B, the result is A.
	/// </summary>
	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		a_eDamageFlag &= ~m_flags;
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
	}
}

[Serializable]
public class BerserkerDamageModifier : DamageModifier
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fMultiplier = 1.1f;

	public BerserkerDamageModifier()
	{
	}

	public override DamageModifier Clone()
	{
		return new BerserkerDamageModifier { m_fMultiplier = m_fMultiplier };
	}

	/// <summary>
	/// Health is clamped at 0, so the divisor health + 1 is at least 1. Example with value 10,
	/// multiplier 1.1 and max health 100: health 99 gives 11 + 10 = 21, and health 0 gives 11 +
	/// 1000 = 1011, so damage grows as health falls.
	/// </summary>
	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		if (a_actorData)
		{
			float health = a_actorData.Health;
			if (health < 0.0f)
				health = 0.0f;
			a_fValue = ((a_fValue * m_fMultiplier) + (a_fValue * (a_actorData.MaxHealth / (health + 1.0f))));
		}
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
	}
}

[Serializable]
public class CrushasaurusDamageModifier : DamageModifier
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDivisor = 600.0f;

	public CrushasaurusDamageModifier()
	{
	}

	public override DamageModifier Clone()
	{
		return new CrushasaurusDamageModifier { m_fDivisor = m_fDivisor };
	}

	/// <summary>
	/// Scales damage by (health + 1) / divisor, with health clamped at 0. With divisor 600 and
	/// value 10, health 599 gives 10 and health 299 gives 5.
	/// </summary>
	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		if (a_actorData)
		{
			float health = a_actorData.Health;
			if (health < 0.0f)
				health = 0.0f;
			a_fValue = (health + 1.0f) / m_fDivisor * a_fValue;
		}
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
	}
}

[Serializable]
public class FlierDamageModifier : DamageModifier
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fAdditive = 1f;

	public FlierDamageModifier()
	{
	}

	public override DamageModifier Clone()
	{
		return new FlierDamageModifier {m_fAdditive = m_fAdditive};
	}

	/// <summary>
	/// The factor is m_fAdditive + level/10 - level/15, which is 1/30 per level. At level 30 with
	/// the default additive of 1, this is 1 + 3 - 2 = 2, so the value doubles. With no actor, or no
	/// leveling component among its children, the value stays unchanged.
	/// </summary>
	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		if (a_actorData)
		{
			MonsterLevelingBehavior levelingBehavior = a_actorData.gameObject.GetComponentInChildren<MonsterLevelingBehavior>();
			if (levelingBehavior != null)
			{
				float add = (levelingBehavior.m_currentLevel / 10f);
				float subtract = (levelingBehavior.m_currentLevel / 15f);
				a_fValue *= m_fAdditive + (add - subtract);
			}
		}
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		ApplyModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag);
	}
}

[Serializable]
public class DirectionalShieldDamageModifier : DamageModifier
{
	public delegate void DamageDelegate(float a_fDamageAmount);
	public delegate void ExpireDelegate();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_shieldHP;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_shieldBlockingAngle;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bIsIndestructible = false;

	public DirectionalShieldDamageModifier()
	{
	}

	public DamageDelegate OnDamage { get; set; }
	public ExpireDelegate OnExpire { get; set; }

	public DirectionalShieldDamageModifier(RequirementList a_requirementList, Operator a_operator, float a_shieldHP, float a_shieldBlockingAngle, bool a_bIsIndestructible) :
		base(a_requirementList, a_operator)
	{
		m_shieldHP = a_shieldHP;
		m_shieldBlockingAngle = a_shieldBlockingAngle;
		m_bIsIndestructible = a_bIsIndestructible;
	}

	public override DamageModifier Clone()
	{
		return new DirectionalShieldDamageModifier(m_requirementList, m_eOperator, m_shieldHP, m_shieldBlockingAngle, m_bIsIndestructible);
	}

	/// <summary>
	/// Unblockable damage, and hits with no attack data or no attacker, pass through. The vector
	/// from defender to attacker is flattened so height is ignored, and its angle to forward is
	/// compared with m_shieldBlockingAngle. Blocked damage is zeroed in both preview and apply, but
	/// only apply reports it to OnDamage and spends shield HP.
	/// </summary>
	private void CheckModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag, bool a_applyModifier)
	{
		if (BitOperations.IsSet(a_eDamageFlag, DamageFlag.DF_UNBLOCKABLE))
		{
			return;
		}

		AttackData attackData = a_participant.GetDataByType<AttackData>();
		if (attackData == null)
		{
			return;
		}

		GameObject attacker = attackData.GetAttacker();
		if (attacker == null)
		{
			return;
		}

		Vector3 vecBetween = attacker.transform.position - a_actorData.transform.position;
		vecBetween.y = 0;

		float angle = Vector3.Angle(a_actorData.transform.forward, vecBetween);
		if (angle <= m_shieldBlockingAngle)
		{
			// && binds tighter than ||, so this reads as indestructible, or invulnerable without
			// an ignore-invulnerability flag. In either case the damage is absorbed without
			// touching HP or calling OnDamage.
			if (m_bIsIndestructible || a_actorData.IsInvulnerable && !DamageBehavior.CheckIgnoreInvFlag(a_eDamageFlag))
			{
				a_fValue = 0.0f;
				return;
			}

			if (a_applyModifier && OnDamage != null)
				OnDamage(a_fValue);

			float damage = a_fValue;
			a_fValue = 0.0f;

			if (a_applyModifier)
			{
				// A hit at least equal to the remaining HP is fully absorbed and expires the
				// shield. With 20 HP left, a hit of 25 becomes 0 and expires it, while a hit of 15
				// leaves 5.
				if (damage >= m_shieldHP)
				{
					Expired = true;
				}
				else
				{
					m_shieldHP -= damage;
				}
			}
		}
	}

	public override void ApplyModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		CheckModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag, true);
	}

	public override void GetModifier(EventParticipant a_participant, ref float a_fValue, ActorData a_actorData, ref DamageFlag a_eDamageFlag)
	{
		CheckModifier(a_participant, ref a_fValue, a_actorData, ref a_eDamageFlag, false);
	}

	/// <summary>
	/// Fires OnExpire once and then clears both callbacks, so a later expiry cannot fire them
	/// again.
	/// </summary>
	public override void OnExpired()
	{
		if (OnExpire != null)
		{
			OnExpire();
			OnExpire = null;
		}
		OnDamage = null;
	}
}
