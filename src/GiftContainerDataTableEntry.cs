/*
 * One row of gift container tuning, keyed by zone, star amount and starting sector, with
 * percentage weights for each kind of reward and lists of creepling and healing-charge gift
 * options. GetGiftContainerData matches rows on the three key fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GiftContainerDataTableEntry
{
    [PropertyFlags(PropertyFlags.PF_SAVE)] public int m_zone;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public int m_starAmount;
    /// <summary>
    /// The lowest sector at which this row applies; within the same zone and stars, a row with a
    /// higher start sector takes over from its own sector onward.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)] public int m_startSector;
    
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_commonPiecePercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_rarePiecePercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_creeplingPercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_healingChargesPercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_normalCoinPercentage;
    [PropertyFlags(PropertyFlags.PF_SAVE)] public float m_jackpotCoinPercentage;

    [PropertyFlags(PropertyFlags.PF_SAVE)] public List<CreeplingGiftData> m_creeplingGiftDataTable = new List<CreeplingGiftData>();
    [PropertyFlags(PropertyFlags.PF_SAVE)] public List<HealingChargeGiftData> m_healingChargesGiftDataTable = new List<HealingChargeGiftData>();
}
