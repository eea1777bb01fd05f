/*
 * Holds one monster's saved progress (level, level cap, unlocked and purchased flags) on top of
 * its character template and the shared level and tier data. Level is 1-based: it indexes the
 * shared level list and picks the tier whose data is used for display offsets. LevelUp and
 * PurchaseRequest change the state, raise the matching static event, log an analytics event and
 * then save all monster data. The two comparers order monsters for lists and for picking a monster
 * to level. Methods that read tiers or level data need SharedMonsterDataTemp and MonsterDataTemp
 * to be assigned first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class MonsterDataInstance : CharacterDataInstance
{
	public delegate void MonsterTimerCallback(MonsterDataInstance monster);
	public static event MonsterTimerCallback OnMonsterLevelingComplete;
	public static event MonsterTimerCallback OnMonsterPurchased;

	/// <summary>
	/// Sorts purchased monsters before unpurchased ones, then higher level first, then by DebugName
	/// ascending; the left and right operands are swapped in the first two checks to make those
	/// orders descending.
	/// </summary>
	public class MonsterDataInstanceComparer : IComparer<MonsterDataInstance>
	{
		public int Compare(MonsterDataInstance a_left, MonsterDataInstance a_right)
		{
			int compareResult = a_right.Purchased.CompareTo(a_left.Purchased);
			if(0 == compareResult)
			{
				compareResult = a_right.Level.CompareTo(a_left.Level);
			}

			if(0 == compareResult)
			{
				compareResult = a_left.DebugName.CompareTo(a_right.DebugName);
			}

			return compareResult;
		}
	}

	/// <summary>
	/// Puts monsters below their current cap first, since false sorts before true. Within each
	/// group it puts higher levels first, then sorts by DebugName ascending.
	/// </summary>
	public class MonsterLevelerComparer : IComparer<MonsterDataInstance>
	{
		public int Compare(MonsterDataInstance a_left, MonsterDataInstance a_right)
		{
			int compareResult = 0;
			
			// this data instance has already hit it's level 
			//cap so its not a candidate
			if(0 == compareResult)
			{
				compareResult = a_left.IsCurrentMaxLevel().CompareTo(a_right.IsCurrentMaxLevel());
			}
			
			
			if(0 == compareResult)
			{
				compareResult = a_right.Level.CompareTo(a_left.Level);
			}
			
			if(0 == compareResult)
			{
				compareResult = a_left.DebugName.CompareTo(a_right.DebugName);
			}
			
			return compareResult;
		}
	}
	
	/// <summary>
	/// Only the fields marked PF_SAVE persist. m_maxLevel starts at 4 and is further limited by the
	/// shared level list in GetCurrentMaxLevel.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private string m_monsterName;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_level = 1;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private int m_maxLevel = 4;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private bool m_unlocked;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	private bool m_purchased;
	
	/// <summary>
	/// Has no PF_SAVE flag, so the stat modifiers are runtime-only and start empty on each load.
	/// </summary>
	private List<AffectStatResult> m_currentStatModifiers = new List<AffectStatResult>();
	
	/// <summary>
	/// Takes the starting level and the unlocked and purchased flags from the template's player
	/// defaults; the parameterless constructor instead keeps the field initializers (level 1, not
	/// unlocked, not purchased).
	/// </summary>
	public MonsterDataInstance(MonsterDataTemplate a_dataTemplate)
	{
		MonsterDataTemp = a_dataTemplate;
		Level = a_dataTemplate.m_playerDataDefaults.m_level;
		Unlocked = a_dataTemplate.m_playerDataDefaults.m_unlocked;
		Purchased = a_dataTemplate.m_playerDataDefaults.m_purchased;
	}

	public MonsterDataInstance()
	{
	}

	public MonsterDataTemplate MonsterDataTemp
	{
		get
		{
			return Template as MonsterDataTemplate;
		}
		// Also copies the template's character name into m_monsterName, which is saved and exposed
		// as SavedMonsterName, so the name persists apart from the template reference.
		set
		{
			Template = value;
			m_monsterName = Template.m_characterName;
		}
	}

	public SharedMonsterDataTemplate SharedMonsterDataTemp
	{
		get;
		set;
	}
	
	public string SavedMonsterName
	{
		get
		{
			return m_monsterName;
		}
	}
	
	public override bool Unlocked
	{
		get
		{
			return m_unlocked;
		}
		set
		{
			m_unlocked = value;
		}
	}
	
	public bool Purchased
	{
		get
		{
			return m_purchased;
		}
		set
		{
			m_purchased = value;
		}
	}
	
	public int Level
	{
		get
		{
			return m_level;
		}
		set
		{
			m_level = value;
		}
	}
	
	public bool IsValidToSelect
	{
		get
		{
			return Purchased;
		}
	}

	public List<AffectStatResult> CurrentStatModifiers
	{
		get
		{
			return m_currentStatModifiers;
		}
		set
		{
			m_currentStatModifiers = value;
		}
	}
	
	public override string ToString ()
	{
		return "MonsterDataTemplate[" + MonsterDataTemp + "] : Level["+Level+"] : Unlocked[" + Unlocked + "] : Purchased["+Purchased+"]";
	}
	
	/// <summary>
	/// Takes the lower of the saved cap and the number of shared level entries, or 1 when no shared
	/// template is set. With m_maxLevel 4, ten entries give 4 and three entries give 3.
	/// </summary>
	public int GetCurrentMaxLevel()
	{
		return Math.Min(m_maxLevel, SharedMonsterDataTemp != null ? SharedMonsterDataTemp.m_levelData.Count : 1);
	}
	
	public int GetAbsoluteMaxLevel()
	{
		return SharedMonsterDataTemp != null ? SharedMonsterDataTemp.m_levelData.Count : 1;
	}
	
	public void SetCurrentMaxLevel(int a_maxLevel)
	{
		m_maxLevel = a_maxLevel;
	}

	public bool IsCurrentMaxLevel()
	{
		return Level >= GetCurrentMaxLevel();
	}

	public bool IsAbsoluteMaxLevel()
	{
		return Level >= GetAbsoluteMaxLevel();	
	}
	
	/// <summary>
	/// Returns the last tier threshold that is at or below level, or 1 if level is below the first
	/// threshold; this assumes m_monsterTiers is ascending. With tiers [5, 10], level 3 gives 1, 7
	/// gives 5 and 12 gives 10. SharedMonsterDataTemp must be set.
	/// </summary>
	public int GetCurrentTierStartLevel(int level)
	{
		int tierStart = 1;
		for(int i = 0; i < SharedMonsterDataTemp.m_monsterTiers.Count; ++i)
		{
			if(level < SharedMonsterDataTemp.m_monsterTiers[i])
			{
				return tierStart;
			}
			tierStart = SharedMonsterDataTemp.m_monsterTiers[i];
		}
		return tierStart;
	}
	
	/// <summary>
	/// True only when level equals one of the thresholds exactly, so with tiers [5, 10] level 5 is
	/// a new tier and level 6 is not.
	/// </summary>
	public bool IsNewTierLevel(int level)
	{
		if(SharedMonsterDataTemp == null )
		{
			return false;
		}

		for(int i = 0; i < SharedMonsterDataTemp.m_monsterTiers.Count; ++i)
		{
			if(level == SharedMonsterDataTemp.m_monsterTiers[i])
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Maps the 1-based Level to a 0-based index, so Level 1 reads entry 0. On a missing template,
	/// a missing list or an out-of-range level it logs an error and returns null.
	/// </summary>
	public SharedMonsterLevelData GetCurrentLevelData()
	{
		if(SharedMonsterDataTemp == null)
		{
			Platform.Logging.Logger.LogError("MonsterDataInstance", "SharedMonsterDataTemplate is null");
			return null;
		}
		
		if(SharedMonsterDataTemp.m_levelData == null)
		{
			Platform.Logging.Logger.LogError("MonsterDataInstance", "SharedMonsterDataTemplate level data list is null");
			return null;
		}
		
		int index = Level - 1;
		
		if(index < 0 || index >= SharedMonsterDataTemp.m_levelData.Count)
		{
			Platform.Logging.Logger.LogError("MonsterDataInstance", "Index [" + index + "] into shared monster level is invalid; " + this.ToString());
			return null;
		}
		
		return SharedMonsterDataTemp.m_levelData[index];
	}

	/// <summary>
	/// The shared template turns the level into a 1-based tier number, which indexes this monster's
	/// own m_tierData. A tier outside that list logs an error and returns null.
	/// </summary>
	public MonsterTierData GetTierData(int a_level)
	{
		int tier = SharedMonsterDataTemp.GetTier(a_level);
		int index = tier - 1;
		
		if(index < 0 || index >= MonsterDataTemp.m_tierData.Count)
		{
			Platform.Logging.Logger.LogError("MonsterDataInstance", "Index [" + index + "] into monster tier data [ " + tier + " ] is invalid; " + this.ToString());
			return null;
		}
		
		return MonsterDataTemp.m_tierData[index];
	}

	public MonsterTierData GetCurrentTierData()
	{
		return GetTierData(Level);
	}

	/// <summary>
	/// Moves the current tier's look-at offset from the object's local space into world space, so
	/// the point follows the object's position, rotation and scale.
	/// </summary>
	public Vector3 GetCenter(GameObject monsterObject)
	{
		return monsterObject.transform.localToWorldMatrix.MultiplyPoint(GetCurrentTierData().m_dialogLookAtOffset);
	}
	
	/// <summary>
	/// Does nothing at or above the current cap. Level is raised before the event fires, so
	/// listeners and the analytics event both see the new level. The save runs even when the prefab
	/// or its TemplateID is missing.
	/// </summary>
	public void LevelUp()
	{
		if(false == IsCurrentMaxLevel())
		{
			++Level;
			
			if(null != OnMonsterLevelingComplete)
			{
				OnMonsterLevelingComplete(this);
			}
			
			GameObject monsterObject = MonsterDataTemp.m_characterPrefab;
			if(null != monsterObject)
			{
				TemplateID templateID = monsterObject.GetComponent<TemplateID>();
				if(null != templateID)
				{
					Platform.Analytics.Analytics.Instance().LogEvent("MONLEVELUP",
					                                     (uint)templateID,
					                                     Level);
				}
			}
			
			MonsterClient.Instance.PlayerDataManager.SaveAllMonsterData();
		}
	}
	
	/// <summary>
	/// Returns at once if already purchased, so repeat calls fire no second event or analytics log.
	/// The flag is set before the event so listeners see the monster as purchased.
	/// </summary>
	public void PurchaseRequest()
	{
		if(Purchased)
		{
			return;
		}
		
		Purchased = true;
		if(null != MonsterDataInstance.OnMonsterPurchased)
		{
			MonsterDataInstance.OnMonsterPurchased(this);
		}
		
		GameObject monsterObject = MonsterDataTemp.m_characterPrefab;
		if(null != monsterObject)
		{
			TemplateID templateID = monsterObject.GetComponent<TemplateID>();
			if(null != templateID)
			{
				Platform.Analytics.Analytics.Instance().LogEvent("MONADD",
				                                     (uint)templateID);
			}
		}
		
		MonsterClient.Instance.PlayerDataManager.SaveAllMonsterData();
	}
}
