/*
 * Serialized data shared by all monsters: outline icons for the basic kind and each premium
 * element, upgrade cost per level, the monster templates, and level thresholds from which GetTier
 * derives a tier.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[PropertyFlags( Save = PropertyFlags.PF_SAVE )]
public class SharedMonsterLevelData
{
	public int m_upgradeCost;
}

[System.Serializable]
public class SharedMonsterDataTemplate : MonoBehaviour 
{
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public NGUITexture m_outlineIconBasic;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public NGUITexture m_outlineIconPremiumFire;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public NGUITexture m_outlineIconPremiumVolt;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public NGUITexture m_outlineIconPremiumIce;

	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public List<SharedMonsterLevelData> m_levelData = null;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public List<MonsterDataTemplate> m_monsterData = null;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public List<int> m_monsterTiers = new List<int>();

	/// <summary>
	/// Tiers start at 1; with thresholds [1, 10, 20], level 15 passes 1 and 10 and stops at 20,
	/// giving tier 2. An empty list, or any threshold reached that does not rise above the previous
	/// one, gives tier 1.
	/// </summary>
	public int GetTier(int a_level)
	{
		int tier = 1;
		
		if(m_monsterTiers == null || m_monsterTiers.Count == 0)
		{
			return tier;
		}
		
		int lastLevel = -1;
		
		for(int i=0; i<m_monsterTiers.Count; i++)
		{
			int levelRequirement = m_monsterTiers[i];
			
			if(levelRequirement <= lastLevel)
			{
				return 1;
			}
			
			lastLevel = levelRequirement;
			
			if(a_level >= levelRequirement)
			{
				tier = i+1;
			}
			else
			{
				break;
			}
		}
		
		return tier;
	}
}
