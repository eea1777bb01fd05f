/*
 * Works out a monster's stats for a level from per-stat base values plus level entries, whose
 * modifiers add up. Each Get*Level method adds the modifiers of every entry up to the requested
 * level. The matching Get* method then turns that total into the final stat through the
 * BaseStatsData for an actor type. GetMovement also scales the movement result by the client's
 * monster movement settings. The stop-at-first-higher-entry loops depend on Start sorting the
 * entries by level first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MonsterLevelDataTemplate : MonoBehaviour
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_baseHP = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_baseStrength = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_baseDefense = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_baseAgility = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_baseMovement = 0;
	/// <summary>
	/// Built lazily by LoadBaseStats and kept for the component's lifetime, keyed by each
	/// BaseStatsData's actor type.
	/// </summary>
	private Dictionary<ActorType, BaseStatsData> m_baseStats;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<MonsterLevelDataEntry> m_levelEntries = new List<MonsterLevelDataEntry>();
	
	public MonsterLevelDataTemplate()
	{
	}
	
	/// <summary>
	/// Entries must be sorted ascending by level before any Get*Level call, because each loop stops
	/// at the first entry above the requested level.
	/// </summary>
	public void Start()
	{
		SortEntries();
	}
	
	private void SortEntries()
	{
		m_levelEntries.Sort(new MonsterLevelDataEntryComparer());
	}

	/// <summary>
	/// Filled only on first use from the BaseStatsData components of the client's base stats
	/// object. Dictionary.Add throws if two components share an actor type.
	/// </summary>
	private void LoadBaseStats()
	{
		//Initialize our base stats
		if(m_baseStats == null)
		{
			m_baseStats = new Dictionary<ActorType, BaseStatsData>();
			BaseStatsData[] stats = MonsterClient.Instance.GetBaseStatsComponent().GetComponents<BaseStatsData>();
			foreach(BaseStatsData statData in stats)
			{
				m_baseStats.Add(statData.m_statsActorType, statData);
			}
		}
	}
	/// <summary>
	/// Adds each entry's HP modifier while the entry's level is at or below a_level. With base 10
	/// and entries (level 2, +3) and (level 5, +4), level 4 gives 13 and level 5 gives 17. The
	/// other Get*Level methods use the same pattern.
	/// </summary>
	public int GetHPLevel(int a_level)
	{
		int baseValue = m_baseHP;
		foreach(MonsterLevelDataEntry entry in m_levelEntries)
		{
			if(entry.m_level <= a_level)
			{
				baseValue += entry.m_modifyHP;
			}
			else
			{
				break;
			}
		}
		
		return baseValue;
	}
	/// <summary>
	/// The summed level value is passed to the actor type's base stats to get the real health. An
	/// actor type with no loaded stats gives 0 rather than an error; strength, defense, agility and
	/// movement work the same way.
	/// </summary>
	public int GetHP(int a_level, ActorType a_actorType)
	{
		int baseValue = GetHPLevel (a_level);
		LoadBaseStats();
		//Add in the base stats
		if(!m_baseStats.ContainsKey(a_actorType))
		{
			return 0;
		}

		return m_baseStats[a_actorType].GetBaseStatsEntry(baseValue).m_healthValue;
		
	}

	public int GetStrengthLevel(int a_level)
	{
		int baseValue = m_baseStrength;
		foreach(MonsterLevelDataEntry entry in m_levelEntries)
		{
			if(entry.m_level <= a_level)
			{
				baseValue += entry.m_modifyStrength;
			}
			else
			{
				break;
			}
		}
		
		return baseValue;
	}
	public int GetStrength(int a_level, ActorType a_actorType)
	{
		int baseValue = GetStrengthLevel (a_level);
		LoadBaseStats();
		//Add in the base stats
		if(!m_baseStats.ContainsKey(a_actorType))
		{
			return 0;
		}
		
		return m_baseStats[a_actorType].GetBaseStatsEntry(baseValue).m_strengthValue;
		
	}
	
	public int GetDefenseLevel(int a_level)
	{
		int baseValue = m_baseDefense;
		foreach(MonsterLevelDataEntry entry in m_levelEntries)
		{
			if(entry.m_level <= a_level)
			{
				baseValue += entry.m_modifyDefense;
			}
			else
			{
				break;
			}
		}
		
		return baseValue;
	}
	public int GetDefense(int a_level, ActorType a_actorType)
	{
		int baseValue = GetDefenseLevel (a_level);
		LoadBaseStats();
		//Add in the base stats
		if(!m_baseStats.ContainsKey(a_actorType))
		{
			return 0;
		}
		
		return m_baseStats[a_actorType].GetBaseStatsEntry(baseValue).m_defenseValue;
		
	}
	
	public int GetAgilityLevel(int a_level)
	{
		int baseValue = m_baseAgility;
		foreach(MonsterLevelDataEntry entry in m_levelEntries)
		{
			if(entry.m_level <= a_level)
			{
				baseValue += entry.m_modifyAgility;
			}
			else
			{
				break;
			}
		}
		
		return baseValue;
	}
	public int GetAgility(int a_level, ActorType a_actorType)
	{
		int baseValue = GetAgilityLevel (a_level);
		LoadBaseStats();
		//Add in the base stats
		if(!m_baseStats.ContainsKey(a_actorType))
		{
			return 0;
		}
		
		return m_baseStats[a_actorType].GetBaseStatsEntry(baseValue).m_agilityValue;
		
	}
	
	public int GetMovementLevel(int a_level)
	{
		int baseValue = m_baseMovement;
		foreach(MonsterLevelDataEntry entry in m_levelEntries)
		{
			if(entry.m_level <= a_level)
			{
				baseValue += entry.m_modifyMovement;
			}
			else
			{
				break;
			}
		}
		
		return baseValue;
	}
	/// <summary>
	/// Returns the movement stat before GetMovement applies the global speed scaling.
	/// </summary>
	public int GetUnmodifiedMovement(int a_level, ActorType a_actorType)
	{
		int baseValue = GetMovementLevel (a_level);
		LoadBaseStats();
		//Add in the base stats
		if(!m_baseStats.ContainsKey(a_actorType))
		{
			return 0;
		}
		
		return m_baseStats[a_actorType].GetBaseStatsEntry(baseValue).m_movementValue;
		
	}
	public int GetMovement(int a_level, ActorType a_actorType)
	{
		int value = GetUnmodifiedMovement(a_level, a_actorType);
		BaseStatsData baseStats = MonsterClient.Instance.BaseStatsData_Monster;
		if(baseStats != null)
		{
			float baseMovementSpeed = MonsterClient.Instance.BaseStatsData_Monster.m_baseMovementSpeed;
			float movementScale = MonsterClient.Instance.BaseStatsData_Monster.m_movementScale;
			// A value of 50 maps to exactly the base speed; each point away from 50 shifts it by
			// movementScale percent. With value 60, scale 2 and base speed 300: ((10 × 2 + 100) /
			// 100) × 300 = 360, truncated to int.
			int scaledMovement = (int) ((((value - 50f) * movementScale + 100f) / 100f) * baseMovementSpeed);
			return scaledMovement;
		}
        // Fallback speed used when the client has no monster base stats.
        return 400;
	}
}

[Serializable]
public class MonsterLevelDataEntry
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_level;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_modifyHP = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_modifyStrength = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_modifyDefense = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_modifyAgility = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_modifyMovement = 0;
	
	public MonsterLevelDataEntry()
	{
	}
}

/// <summary>
/// Sorts entries by level ascending. Entries with equal levels may end up in any order, which does
/// not change the sums, since all of them are included.
/// </summary>
public class MonsterLevelDataEntryComparer : IComparer<MonsterLevelDataEntry>
{
	public int Compare(MonsterLevelDataEntry a_left, MonsterLevelDataEntry a_right)
	{
		return a_left.m_level.CompareTo(a_right.m_level);
	}
}
