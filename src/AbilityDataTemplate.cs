/*
 * Describes an ability across levels. Each AbilityInstanceData pairs an ability template with the
 * level it applies from and extra logic. AbilityDataTemplate holds a list of these with a slot, a
 * priority and UI text, and picks the entry that fits a level.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AbilityInstanceData
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AbilityTemplate m_ability;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_level = 1;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_extendedAbilityLogic = new SerializedList(typeof(ExtendedAbilityLogic));
	
	/// <summary>
	/// Sets the list's element type to ExtendedAbilityLogic again after loading, matching the
	/// constructor.
	/// </summary>
	public void OnPostLoad()
	{
		m_extendedAbilityLogic.SetListType(typeof(ExtendedAbilityLogic));
	}
}

[System.Serializable]
public class AbilityDataTemplate : MonoBehaviour
{
	public enum AbilitySlot
	{
		None = 0,
		Element,
		Ability_One,
		Ability_Two,
		Basic,
		Basic_Ground,
		Basic_Alternate,
		Basic_Aerial,
	}
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_iPriorityLevel = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AbilitySlot m_abilitySlot = AbilitySlot.None;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<AbilityInstanceData> m_AbilityTemplates = new List<AbilityInstanceData>();
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AbilityUIData m_abilityUIData = new AbilityUIData();

	[System.Serializable]
	public class AbilityUIData
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public LocalizationText m_abilityName;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public LocalizationText m_abilityDescription;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public LocalizationText m_upgradeDescription;
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public NGUITexture m_abilityIconOverride = new NGUITexture();
	}

	/// <summary>
	/// Returns the entry with the highest m_level not above a_level, or null when the list is empty
	/// or every entry is above it. For example, entries at levels 1, 3 and 5 with a_level 4 give
	/// the level 3 entry. On ties the first listed entry wins.
	/// </summary>
	public AbilityInstanceData GetAbilityForLevel(int a_level)
	{
		AbilityInstanceData bestData = null;
		
		foreach(AbilityInstanceData data in m_AbilityTemplates)
		{
			if(data.m_level <= a_level)
			{
				if(bestData == null || data.m_level > bestData.m_level)
				{
					bestData = data;
				}
			}
		}

		return bestData;
	}

	/// <summary>
	/// Returns the entry with the highest m_level regardless of any cap, the first one on ties, or
	/// null for an empty list.
	/// </summary>
	public AbilityInstanceData GetHighestLevelAbility()
	{
		AbilityInstanceData bestData = null;

		foreach(AbilityInstanceData data in m_AbilityTemplates)
		{
			if(bestData == null || data.m_level > bestData.m_level)
			{
				bestData = data;
			}
		}

		return bestData;
	}
}
