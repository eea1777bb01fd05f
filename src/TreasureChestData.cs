/*
 * Serializable treasure chest tuning: relative weights for each reward category, along with
 * minimum and maximum counts and weighted tables for humans, creeplings, atomium and healing
 * charges. All fields are marked PF_SAVE.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TreasureChestData
{
	/// <summary>
	/// Weights are relative. GetTreasureChestReward sums the atomium, blueprint, creepling, human
	/// and healing weights and draws within that total, so they need not add to 100.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_humanPercentage = 0f;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_atomiumPercentage = 0f;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_creeplingPercentage = 0f;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_blueprintPercentage = 0f;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_healingChargePercentage = 0f;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public float m_rareBlueprintPercentage = 0f;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_minHumans = 1;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_maxHumans = 1;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<HumanGiftData> m_humanGiftData = new List<HumanGiftData>();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_minCreeplings = 1;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_maxCreeplings = 1;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<CreeplingGiftData> m_creeplingGiftData = new List<CreeplingGiftData>();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<AtomiumGiftData> m_atomiumGiftData = new List<AtomiumGiftData>();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<HealingChargeGiftData> m_healingChargeGiftData = new List<HealingChargeGiftData>();
}
