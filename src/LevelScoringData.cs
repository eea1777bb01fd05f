/*
 * Serializable per-level scoring settings: minimum scores for one, two and three stars, a bonus
 * reward per star count and a medal bonus. Each field is marked PF_SAVE for the property system.
 */
using UnityEngine;

[System.Serializable]
public class LevelScoringData
{				
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_oneStarMinimumScore;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_twoStarMinimumScore;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_threeStarMinimumScore;
	
	/// <summary>
	/// These bonus names match the ones GiftManager.GetCoinReward reads to scale atomium coin
	/// gifts.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_oneStarBonusReward;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_twoStarBonusReward;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_threeStarBonusReward;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_monsterMedalBonus;
}
