/*
 * Describes the speakers a dialog can use, each supplying a portrait and, for some, a scene object
 * to act as the speaker and an offset to look at. SimpleSpeaker only holds a portrait;
 * EquipmentSpeaker and MonsterSpeaker find their objects through the player data and the cave
 * manager. DialogUIData keeps the three speaker lists and finds a speaker by id or name across
 * them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SimpleSpeaker : DialogSpeaker
{
	public NGUITexture portrait = new NGUITexture();

	public override NGUITexture GetPortrait()
	{
		return portrait;
	}
}

[Serializable]
public class EquipmentSpeaker : DialogSpeaker
{
	public EquipmentBehaviorTemplate equipmentTemplate;
	public NGUITexture portrait = new NGUITexture();
	public override NGUITexture GetPortrait()
	{
		return portrait;
	}
	
	public override GameObject GetActor()
	{
		// Without a cave manager there is no equipment to find, so no actor is returned.
		CaveManager caveMan = MonsterClient.Instance.CaveMan;
		if(caveMan)
		{
			EquipmentDataInstance data = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(equipmentTemplate);

			GameObject equipment = caveMan.GetEquipmentFromData(data);
			
			EquipmentBehavior equipmentBehavior = equipment.GetComponent<EquipmentBehavior>();

			// The equipment's Servo is returned as the actor, not the equipment object itself.
			return equipmentBehavior.Servo;
		}

		return null;
	}
}
[Serializable]
public class MonsterSpeaker : DialogSpeaker
{
	[AssetRef.Set(new int[] { 2 })]
	public AssetRef monsterTemplateRef = null;
	
	public MonsterDataTemplate monsterTemplate
	{
		get
		{
			// Returns null when no asset is assigned, and GetPortrait, GetActor and
			// GetLookAtOffset all pass this on to player data lookups.
			return monsterTemplateRef != null ? monsterTemplateRef.GetComponent<MonsterDataTemplate>() : null;
		}
	}
	
	public override NGUITexture GetPortrait()
	{
		int level = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate).Level;
		// The portrait depends on the player's current level for that monster, so it can change as
		// the monster levels up.
		return monsterTemplate.GetSilhouetteIconFromLevel(level);
	}
	
	public override GameObject GetActor()
	{
		CaveManager caveMan = MonsterClient.Instance.CaveMan;

		if(caveMan)
		{
			MonsterDataInstance data = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate);
			return caveMan.GetMonsterFromData(data);
	
		}
		else if(MonsterClient.Instance.MonsterObjects != null)
		{
			return MonsterClient.Instance.GetSelectedMonster(monsterTemplate);
		}

		return null;
	}
	
	public override Vector3 GetLookAtOffset()
	{
		MonsterDataInstance data = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate);
		MonsterTierData tierData = data.GetCurrentTierData();

		// The offset comes from the monster's current tier, so it can change as the monster's tier
		// does.
		return tierData.m_dialogLookAtOffset;
	}
}

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class DialogUIData : MonoBehaviour 
{
	public GameObject m_dialogCamera;

	public List<EquipmentSpeaker> m_equipmentSpeakers = new List<EquipmentSpeaker>();
	public List<MonsterSpeaker> m_monsterSpeakers = new List<MonsterSpeaker>();
	public List<SimpleSpeaker> m_otherSpeakers = new List<SimpleSpeaker>();
	
	/// <summary>
	/// Searches equipment, then monster, then other speakers and returns the first match, so a
	/// repeated id resolves to the earliest list; returns null when nothing matches.
	/// </summary>
	public DialogSpeaker GetSpeaker(int id)
	{
		foreach(var speaker in m_equipmentSpeakers)
		{
			if(speaker.id == id)
			{
				return speaker;
			}
		}
		
		foreach(var speaker in m_monsterSpeakers)
		{
			if(speaker.id == id)
			{
				return speaker;
			}
		}
		
		foreach(var speaker in m_otherSpeakers)
		{
			if(speaker.id == id)
			{
				return speaker;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Same search order as the id lookup, with names matched exactly.
	/// </summary>
	public DialogSpeaker GetSpeaker(string name)
	{
		foreach(var speaker in m_equipmentSpeakers)
		{
			if(speaker.name == name)
			{
				return speaker;
			}
		}
		
		foreach(var speaker in m_monsterSpeakers)
		{
			if(speaker.name == name)
			{
				return speaker;
			}
		}
		
		foreach(var speaker in m_otherSpeakers)
		{
			if(speaker.name == name)
			{
				return speaker;
			}
		}
		
		return null;
	}
}

public abstract class DialogSpeaker
{
	public string name;
	public LocalizationText m_localizedName;
	[HideInInspector]
	public int id = 0;
	
	public DialogSpeaker() 
	{
		// The field initializer sets id to 0 before this runs, so each new speaker takes an id
		// from GameUtils.GetUniqueId.
		if(id == 0)
		{
			id = GameUtils.GetUniqueId();
		}
	}

	/// <summary>
	/// The base speaker has no portrait, actor or offset; subclasses override only what they
	/// provide.
	/// </summary>
	public virtual NGUITexture GetPortrait()
	{
		return null;
	}
	public virtual GameObject GetActor()
	{
		return null;
	}
	public virtual Vector3 GetLookAtOffset()
	{
		return Vector3.zero;
	}
}
