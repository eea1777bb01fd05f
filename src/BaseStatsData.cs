/*
 * Holds a per-level table of base stat values and a few movement and defense scaling constants,
 * all flagged for saving. Start calls Initialize, which sorts the table by level using the
 * comparer at the bottom. GetBaseStatsEntry then looks up a row by exact level and falls back on
 * the last row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BaseStatsDataTableEntry
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_baseLevel		= 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_healthValue	= 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_strengthValue	= 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_defenseValue	= 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_agilityValue	= 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int			m_movementValue = 0;
}
	
[Serializable]
public class BaseStatsData : MonoBehaviour
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<BaseStatsDataTableEntry>	m_baseStatsEntries			= new List<BaseStatsDataTableEntry>();
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float							m_defenseMitigationScale	= 9.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float							m_baseMovementSpeed			= 400f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float							m_movementScale				= 2f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ActorType						m_statsActorType			= ActorType.AT_Monster;
	
	
	public void			Start()
	{
		Initialize();
	}
	
	public bool		Initialize()
	{
		SortEntries();
		
		return true;
	}
	
	private void			SortEntries()
	{
		// Sorts ascending by m_baseLevel so the last entry is the highest level, which
		// GetBaseStatsEntry relies on. List.Sort is not stable, so entries that share a level may
		// end up in any order.
		m_baseStatsEntries.Sort(new BaseStatsDataTableEntryComparer());
	}
	
	public BaseStatsDataTableEntry
			GetBaseStatsEntry(int a_level)
	{
		// A linear scan where the first entry with an equal level wins.
		foreach(BaseStatsDataTableEntry entry in m_baseStatsEntries)
		{
			if(entry.m_baseLevel == a_level){
				return entry;
			}
		}
		// When no level matches, the last entry is returned, which after sorting is the highest.
		// With levels 1, 2 and 3, a request for 7 or for 0 both get level 3. An empty list throws
		// here.
		return m_baseStatsEntries[m_baseStatsEntries.Count-1];
	}
}


public class BaseStatsDataTableEntryComparer : IComparer<BaseStatsDataTableEntry>
{
	public int Compare(BaseStatsDataTableEntry a_left, BaseStatsDataTableEntry a_right)
	{
		return a_left.m_baseLevel.CompareTo(a_right.m_baseLevel);
	}
}
