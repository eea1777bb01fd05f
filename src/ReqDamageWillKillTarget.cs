using UnityEngine;
using System;

[Serializable, PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReqDamageWillKillTarget : Requirement
{
	/// <summary>
	/// Initialize a new <see cref="ReqDamageWillKillTarget"/> object using default values.
	/// </summary>
	public ReqDamageWillKillTarget()
	{
	}

	/// <summary>
	/// Copy Constructor. Initialize a new <see cref="ReqDamageWillKillTarget"/> object using
	/// the values from the supplied object.
	/// </summary>
	/// <param name="a_copy">The object to copy values from.</param>
	public ReqDamageWillKillTarget(ReqDamageWillKillTarget a_copy)
		: base(a_copy)
	{
		this.m_damageMultiplierKey = a_copy.m_damageMultiplierKey;
		this.m_flatDamageKey = a_copy.m_flatDamageKey;
		this.m_eDamageFlags = a_copy.m_eDamageFlags;
	}

	/// <see cref="Requirement.Clone"/>
	public override Requirement Clone()
	{
		return new ReqDamageWillKillTarget(this);
	}

	/// <summary>
	/// Predicts whether this ability's hit on the target is lethal; any missing owner, target,
	/// cache or ability data gives false.
	/// </summary>
	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}

		EffectEventData a_effectEvent  = a_participant.GetDataByType<EffectEventData>();
		
		if (a_effectEvent == null)
		{
			return false;
		}

		GameObject a_owner = a_effectEvent.GetOwner();
		GameObject a_target = a_effectEvent.GetTarget();

		if (a_owner == null || a_target == null)
		{
			return false;
		}

		DataCacheBehavior a_ownerCache = a_owner.GetComponent<DataCacheBehavior>();
		DataCacheBehavior a_targetCache = a_target.GetComponent<DataCacheBehavior>();

		if (a_ownerCache == null || a_targetCache == null)
		{
			return false;
		}

		AbilityData pAbilityData = a_participant.GetDataByType<AbilityData>();

		if (pAbilityData == null)
		{
			return false;
		}


		// A key that is absent reads as zero, so with empty keys both the flat damage and the
		// multiplier are 0.
		float flatDamage = a_ownerCache.KeyValueBehavior.GetValueOrZero(m_flatDamageKey);
		float damageMultiplier = a_ownerCache.KeyValueBehavior.GetValueOrZero(m_damageMultiplierKey);

		float attackDamage = 1.0f;

		// pAbilityData is always non-null here, so the actor's attack value is used only when the
		// ability has no instance.
		if (pAbilityData != null && pAbilityData.Instance != null)
		{
			attackDamage = pAbilityData.Instance.GetDamage();
		}
		else if(a_ownerCache.ActorData)
		{
			attackDamage = a_ownerCache.ActorData.TotalAttackValue;
		}

		// The same modifiers are applied to both the attack damage and the flat damage, and they
		// may change a local copy of the flags in place.
		DamageFlag eDamageFlags = m_eDamageFlags;
		if (a_ownerCache.ActorData)
		{
			a_ownerCache.ActorData.ApplyDamageModification(a_participant,
														   ref attackDamage,
														   ref eDamageFlags);
			a_ownerCache.ActorData.ApplyDamageModification(a_participant,
														   ref flatDamage,
														   ref eDamageFlags);
		}

		return MonsterClientUtility.WillDamageKillTarget(a_participant, 
														 a_ownerCache,
														 a_targetCache,
														 flatDamage,
														 attackDamage,
														 damageMultiplier,
														 ref eDamageFlags);
	}

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_damageMultiplierKey = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_flatDamageKey = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public DamageFlag m_eDamageFlags = DamageFlag.DF_NONE;
}
