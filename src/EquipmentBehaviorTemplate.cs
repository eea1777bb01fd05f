/*
 * Data types that describe equipment. EquipmentDataTemplate holds per-item defaults,
 * EquipmentRankData describes one rank's upgrade, cost and model, and EquipmentBehaviorTemplate
 * collects the ranks plus the servo, effect and text used by EquipmentBehavior. Callers pass ranks
 * as 1-based numbers, but m_ranks is a 0-based list, so rank r lives at index r - 1.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class EquipmentDataTemplate : MonoBehaviour
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_name;
    
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_defaultUnlocked = false;
    
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public EquipmentBehaviorTemplate m_equipmentPrefab = null;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_defaultRank = 1;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_defaultMaxRank = 10;
}

[Serializable]
public class EquipmentRankData
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public EquipmentUpgrade m_equipmentUpgrade = new EquipmentUpgrade();
    public int m_upgradeCost = 0;
    public PlayerDataManager.ResourceType m_upgradeCurrency = PlayerDataManager.ResourceType.RESOURCE_BASIC;

    [AssetRef.SetAttribute(AssetType.Prefab)]
    public AssetRef m_rankPrefabRef = null;

    /// <summary>
    /// Resolved through the asset reference on every read; null when no reference is set.
    /// </summary>
    public GameObject m_rankPrefab { get { return m_rankPrefabRef == null ? null : m_rankPrefabRef.GetGameObject(); } }

    public LocalizationText m_rankDescription;
}

public class EquipmentBehaviorTemplate : BehaviorTemplate
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_equipmentName = null;

    [ETLDisplayName]
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public LocalizationText m_equipmentNameLocalized;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public LocalizationText m_description;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public LocalizationText m_upgradeTabTitle;

    /// <summary>
    /// Index 0 holds rank 1.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<EquipmentRankData> m_ranks = new List<EquipmentRankData>();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public AssetRef m_upgradeEffectRef = null;

    public GameObject m_upgradeEffect { get { return m_upgradeEffectRef == null ? null : m_upgradeEffectRef.GetGameObject(); } }
    
    /// <summary>
    /// How long EquipmentBehavior keeps the upgrade effect before handing it back to the pool.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_upgradeEffectLifetime = 0;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public AssetRef m_servoPrefabRef = null;

    public GameObject m_servoPrefab { get { return m_servoPrefabRef == null ? null : m_servoPrefabRef.GetGameObject(); } }

    /// <summary>
    /// EquipmentBehavior uses only this transform's name, to find a child of its own object.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public Transform m_servoTransform = null;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_upgradeButtonSound;

    /// <summary>
    /// Returns null here; subclasses may override it to supply a window.
    /// </summary>
    public virtual EquipmentWindow CreateWindow()
    {
        return null;
    }

    public override string BehaviorName()
    {
        return "EquipmentBehavior";
    }

    /// <summary>
    /// Applies rewards cumulatively from index 0 up to a_endRankInclusive - 1 and stops at the end
    /// of the list. For example, with 5 ranks and a_endRankInclusive 3, indices 0, 1 and 2 apply,
    /// and a value of 0 applies none. Null entries and null upgrades are skipped.
    /// </summary>
    public void ApplyEquipmentUpgrades(GameObject a_objectToApply, int a_endRankInclusive)
    {
        if (m_ranks == null)
        {
            // already been destroyed
            return;
        }

        for (int i = 0; i < a_endRankInclusive
                        && i < m_ranks.Count; ++i)
        {
            EquipmentRankData rankData = m_ranks[i];

            if (rankData != null
                && rankData.m_equipmentUpgrade != null)
            {
                rankData.m_equipmentUpgrade.ApplyRewards(a_objectToApply);
            }
        }
    }

    /// <summary>
    /// Converts the 1-based rank to an index and returns null for any out-of-range rank or missing
    /// data; rank 1 reads m_ranks[0], while rank 0 gives index -1 and returns null.
    /// </summary>
    public T GetEquipmentModifierTypeForRank<T>(int a_rank) where T : EquipmentModifier
    {
        int adjustedIndex = a_rank - 1;

        if (m_ranks == null
            || adjustedIndex < 0
            || adjustedIndex >= m_ranks.Count)
        {
            return null;
        }

        EquipmentRankData rankData = m_ranks[adjustedIndex];

        if (rankData == null)
        {
            return null;
        }

        EquipmentUpgrade upgrade = rankData.m_equipmentUpgrade;

        if (upgrade == null)
        {
            return null;
        }

        return upgrade.GetRewardByType<T>();
    }
}
