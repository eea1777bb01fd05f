using System;
using UnityEngine;

public class UpgradeEquipmentBehavior : EquipmentBehavior
{
}

/// <summary>
/// A simple interface so that our systems can be Upgradeable without knowing the specifics about
/// what attribute they upgrade.
/// </summary>
public abstract class EquipmentModifier
{
    /// <summary>
    /// Implementations read their settings from saved fields. Each one checks its own owner or
    /// components and does nothing when these are absent.
    /// </summary>
    public abstract void ApplyUpgrade(GameObject a_owner);

    public virtual void OnRankObtained(EquipmentDataInstance a_equipment) { }
}

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class NoOpModifier : EquipmentModifier
{
    public override void ApplyUpgrade(GameObject a_owner) { }
}


/// <summary>
/// Applied to Monster's ActorDataTemplate's m_BaseHealthRegenPercent, used by Monster's health system, sets how much hp the Monster
/// regenerates as a percentage of the total health every second.
/// </summary>
public class MonsterRegenModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_healthPercentPerTick = 0.05f;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            ActorDataTemplate actorData = a_owner.GetComponent<ActorDataTemplate>();
            if (actorData)
            {
                actorData.m_BaseHealthRegenPercent = m_healthPercentPerTick;
            }
        }
    }
}

/// <summary>
/// Applied to BoardManager's MonsterTeleporter, sets the MonsterSlots that the Monster spawns
/// </summary>
public class MonsterSlotModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_slotsToAdd = 1;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            MonsterTeleporter tele = a_owner.GetComponent<MonsterTeleporter>();
            if (tele)
            {
                // Adds slots on every call, so applying the upgrade twice counts it twice.
                tele.MonsterSlots += m_slotsToAdd;
            }
        }
    }

    public override void OnRankObtained(EquipmentDataInstance a_equipment)
    {
        a_equipment.HasUnseenUIGenericUpgrade = true;
    }
}

/// <summary>
/// Applied to BoardManager's MonsterTeleporter's CooldownTimer, sets the delay that it takes to swap monsters
/// </summary>
public class MonsterSwapCooldownModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_modifier = 1;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            MonsterTeleporter tele = a_owner.GetComponent<MonsterTeleporter>();
            if (tele)
            {
                // Multiplies the timer, so repeated applications compound. For example, 0.8
                // applied twice turns 10s into 6.4s.
                tele.m_cooldownTimer *= m_modifier;
            }
        }
    }
}

/// <summary>
/// Applies to the CreeplingManager, determines the time between creeplings can be spawned in the shovel meter.
/// </summary>
public class CreeplingSpawnCooldownModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_cooldownTimeOverride = 1;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner) {
            CreeplingManager manager = a_owner.GetComponent<CreeplingManager>();
            if (manager)
            {
                // Overrides the cooldown rather than scaling it, so the last rank applied wins.
                manager.m_creeplingCooldownTime = m_cooldownTimeOverride;
            }
        }
    }
}

/// <summary>
/// Applies to an Element component, and modifies what the destruction pattern of a Monster is.
/// </summary>
public class ElementPatternModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_destructionPattern;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        // Nothing happens unless a pattern is assigned and the owner's element type matches.
        if (a_owner && m_destructionPattern)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element && element.Element.ElementType == m_elementType)
            {
                element.Element.DestructionPattern = m_destructionPattern;
            }
        }
    }
}

/// <summary>
/// Applies to an AbilityInstance, and modifies what the cooldown of an Element-Ability is.
/// </summary>
public class AbilityCooldownModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fReductionPercentage = 1.0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sAbilityDebugName = string.Empty;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        // The percentage is given in whole percent, and zero or less is ignored.
        if(a_owner == null || m_fReductionPercentage <= 0.0f || string.IsNullOrEmpty(m_sAbilityDebugName))
        {
            return;
        }


        AbilityBehavior abilityBehavior = a_owner.GetComponentInChildren<AbilityBehavior>();
        if(abilityBehavior != null)
        {
            //If we find the desired Ability, let's reduce the cooldown time.
            AbilityInstance ability = abilityBehavior.GetAbilityByDebugName(m_sAbilityDebugName);
            if(ability != null)
            {
                float fBaseCooldown = ability.GetBaseCooldownTime();
                // Stores an adjustment rather than changing the base cooldown. For example, a 20s
                // base with 25 gives an adjustment of 5s. Reapplying gives the same value.
                ability.CoolDownAdjustment = fBaseCooldown * (m_fReductionPercentage / 100.0f);
            }
        }
    }
}

/// <summary>
/// Applies to an AbilityInstance, and modifies what the duration of an Element-Ability is.
/// </summary>
public class ElementAbilityDurationModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fIncreasePercentage = 1.0f;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if(a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if(element && element.Element && element.Element.ElementType == m_elementType)
            {
                float duration = element.Element.Duration;
                // Grows the current duration, so repeated calls compound. For example, 10s with 50
                // becomes 15s, then 22.5s.
                element.Element.Duration += (duration * (m_fIncreasePercentage / 100.0f));
            }
        }
    }
}

/// <summary>
/// Defines if our elemental ability applies its debuff to buildings
/// </summary>
public class ElementalBuildingDebuffModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnableBuildingDebuff = true;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element && element.Element.ElementType == m_elementType)
            {
                element.Element.ApplyBuildingDebuff = m_bEnableBuildingDebuff;
            }
        }
    }
}

/// <summary>
/// Defines what the Elemental-EquipmentLevel should be.
/// </summary>
public class ElementalEquipmentLevelModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_equipmentLevel = 1;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element && element.Element.ElementType == m_elementType)
            {
                element.Element.ElementalEquipmentLevel = m_equipmentLevel;
            }
        }
    }
}

/// <summary>
/// Defines if our elemental ability applies Aoe-Debuff
/// </summary>
public class ElementalAOEDebuffModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnableAoeDebuff = true;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element && element.Element.ElementType == m_elementType)
            {
                element.Element.ApplyAoeDebuff = m_bEnableAoeDebuff;
            }
        }
    }
}

/// <summary>
/// Defines if our elemental ability applies Exploding-Feature
/// </summary>
public class ElementalFodderBuildingExplode : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnableExplodingFodder = true;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element && element.Element.ElementType == m_elementType)
            {
                element.Element.ExplodingFodder = m_bEnableExplodingFodder;
            }
        }
    }
}

/// <summary>
/// Defines the amount of Creeplings we can choose at the Creepling-Select-Menu
/// </summary>
public class CreeplingCapacityModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_creeplingCapacity = 5;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        // The capacity only ever rises, and is saved only when it changes.
        if(m_creeplingCapacity > MonsterClient.Instance.PlayerDataManager.CreeplingCapacity)
        {
            MonsterClient.Instance.PlayerDataManager.CreeplingCapacity = m_creeplingCapacity;
            MonsterClient.Instance.PlayerDataManager.SaveStoredData();
        }
    }
}

/// <summary>
/// Defines the amount of Healing-Charges available.
/// </summary>
public class HealingChargeModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_healingCharges = 3;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        PlayerDataManager playerData = MonsterClient.Instance.PlayerDataManager;
        // The maximum charges only ever rise, and an equal or lower value is ignored.
        if(m_healingCharges > playerData.MaxHealingCharges)
        {
            playerData.OnMaxChargesUpgraded(m_healingCharges);
        }
    }
}

/// <summary>
/// Defines the timemodifier of how long it takes to get a new Healingcharge
/// </summary>
public class HealingTimeModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_multiplier = 0.5f;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        PlayerDataManager playerData = MonsterClient.Instance.PlayerDataManager;
        // The multiplier only ever falls, so a smaller value means faster charge refills.
        if (m_multiplier < playerData.HealingChargeTimeMultiplier)
        {
            playerData.HealingChargeTimeMultiplier = m_multiplier;
            playerData.SaveStoredData();
        }
    }
}


/// <summary>
/// Used for the monsters' elemental spike damage. It modify the elemental spikes monster stats modifiers.
/// </summary>
public class AffectMonsterStatModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public AffectStatResult m_statResult = new AffectStatResult();

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
            if (element && element.Element && element.Element.ElementType == m_elementType)
            {
                // NOTE: ADD THIS STAT MODIFIER TO THE ELEMENT-PATTERN OF THE MONSTER-ACTOR THAT TRIGGERED IT
                element.Element.m_affectStats.Add(m_statResult);
            }
            else
            {
                // The global branch runs only when the owner has no matching element and the type
                // is INVALID. Contains stops a monster from getting the same result twice.
                if(m_elementType == ElementType.ELEMENT_NONE) // ALL
                {
                    // NOTE: ADD THIS STAT MODIFIER TO ALL MONSTERS GLOBALLY
                    foreach (MonsterDataInstance monsterInstance in MonsterClient.Instance.PlayerDataManager.MonsterDataMap.Values)
                    {
                        if(monsterInstance.CurrentStatModifiers.Contains(m_statResult) == false)
                        {
                            monsterInstance.CurrentStatModifiers.Add(m_statResult);
                        }
                    }
                }
            }
        }
    }
}

/// <summary>
/// Used for the cleaners' elemental spike's damage. It modify the elemental spikes cleaners stat modifiers.
/// </summary>
public class AffectCreeplingStatModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public AffectStatResult m_statResult = new AffectStatResult();

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            // NOTE: ADD THIS STAT MODIFIER TO ALL CLEANERS GLOBALLY
            foreach (CreeplingDataInstance creepling in MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values)
            {
                //If we have a GameManager (so we are not inside the caveview, where is 'null')
                if (MonsterClient.Instance.GameManager != null && creepling.CurrentStatModifiers.Contains(m_statResult) == false)
                {
                    creepling.CurrentStatModifiers.Add(m_statResult);
                }
            }
        }
    }
}

/// <summary>
/// Applied to MonsterDataTemplate's m_maxLevel, used by Monster's leveling system to set the max level.
/// </summary>
public class MonsterMaxLevelModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_newMaxLevel = 9;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            bool madeChange = false;
            foreach (MonsterDataInstance monsterInstance in MonsterClient.Instance.PlayerDataManager.MonsterDataMap.Values)
            {
                // Sets the cap on every monster unconditionally, so a lower value would lower it.
                // A save happens only if some monster changed.
                if (monsterInstance.GetCurrentMaxLevel() != m_newMaxLevel)
                {
                    monsterInstance.SetCurrentMaxLevel(m_newMaxLevel);
                    madeChange = true;
                }
            }

            if(madeChange)
            {
                MonsterClient.Instance.PlayerDataManager.SaveAllMonsterData();
            }
        }
    }
}

/// <summary>
/// Applied to PlayerDataManager's ClonerRewardPercentageModifier, used by the
/// InteractableCleanerBehavior's Cloner system to set the cloner chance
/// </summary>
public class ClonerRewardPercentageModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_newRewardPercentage = 0;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            foreach (CreeplingDataInstance creepling in MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values)
            {
                creepling.RewardPercentChance = m_newRewardPercentage;
            }
        }
    }
}

/// <summary>
/// Applied to PlayerDataManager's CreeplingDataInstance, used by the
/// UpgradeEquipmentWindow's creepling system to set the cap on the amount of refills
/// </summary>
public class CreeplingRefillModifier : EquipmentModifier
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_refillCap = 0;

    public override void ApplyUpgrade(GameObject a_owner)
    {
        if (a_owner)
        {
            // Refill cleaners every time you upgrade this.
            foreach (CreeplingDataInstance creepling in MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values)
            {
                // Tops each creepling up to the cap and never takes any away. The change is
                // recorded in the ledger as a purchase.
                if(creepling.NumOwned < m_refillCap)
                {
                    creepling.SetNumOwned(m_refillCap, Accounting.Ledger.Reason.Purchase, "EquipmentUpgrade");
                }
            }
        }
    }
}

[Serializable]
public class EquipmentUpgrade
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_rewardList = new SerializedList(typeof(EquipmentModifier));

    public void ApplyRewards(GameObject a_object)
    {
        foreach(EquipmentModifier reward in m_rewardList)
        {
            if(reward != null)
            {
                reward.ApplyUpgrade(a_object);
            }
        }
    }

    public void OnRankObtained(EquipmentDataInstance a_equipment)
    {
        foreach(EquipmentModifier reward in m_rewardList)
        {
            if(reward != null)
            {
                reward.OnRankObtained(a_equipment);
            }
        }
    }

    /// <summary>
    /// Useful for when we want to query for a specific embedded type. 
    /// </summary>
    public T GetRewardByType<T>()
        where T : EquipmentModifier
    {
        foreach (EquipmentModifier reward in m_rewardList)
        {
            // Matches the exact type, so subclasses of T are not returned. Only the first match is
            // returned, and null if there is none.
            if (reward != null && reward.GetType() == typeof(T))
            {
                return reward as T;
            }
        }

        return null;
    }

    /// <summary>
    /// Restores the element type before loading, so entries deserialize as EquipmentModifier.
    /// </summary>
    public void OnPostLoad()
    {
        m_rewardList.SetListType(typeof(EquipmentModifier));
        m_rewardList.LoadList();
    }
}
