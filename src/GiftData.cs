/*
 * Serializable tuning records for gift rewards. Most of them pair a percentage with either an
 * amount or an object. The coin record instead holds low and high bounds for each star count, for
 * both standard and jackpot payouts.
 */
using System;
using UnityEngine;


[Serializable]
public class AtomiumGiftData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_atomiumAmountPercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public int m_atomiumGiftAmount;
}

[Serializable]
public class CoinGiftData
{
    /// <summary>
    /// Each Low/High pair bounds one star tier; the jackpot fields repeat the same set for jackpot
    /// payouts.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_standardOneStarLow;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_standardOneStarHigh;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_standardTwoStarLow;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_standardTwoStarHigh;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_standardThreeStarLow;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_standardThreeStarHigh;
    
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotOneStarLow;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotOneStarHigh;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotTwoStarLow;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotTwoStarHigh;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotThreeStarLow;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotThreeStarHigh;
}

[Serializable]
public class HealingChargeGiftData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_healingChargeAmountPercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public int m_healingChargeGiftAmount;
}

[Serializable]
public class CreeplingGiftData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_creeplingPercentage;
    /// <summary>
    /// The attribute marks the reference as pointing at a character data asset.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)] [AssetRef.Set(AssetRefType.CharacterDataAsset)] public AssetRef m_creeplingDataObjectRef;
    /// <summary>
    /// Resolves the asset reference on every read and gives null when no reference is set.
    /// </summary>
    public GameObject m_creeplingDataObject { get { return m_creeplingDataObjectRef != null ? m_creeplingDataObjectRef.GetGameObject() : null; } }
}

[Serializable]
public class HumanGiftData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_humanPercentage;
    /// <summary>
    /// Unlike the creepling record, this holds a direct GameObject reference rather than an asset
    /// reference.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_humanObject;
}

[Serializable]
public class MonsterniteGiftData
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_monsternitePercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public int m_monsterniteGiftAmount;
}
