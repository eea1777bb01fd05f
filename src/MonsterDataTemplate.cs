using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MonsterTierData
{
	public Vector3 m_dialogLookAtOffset = new Vector3(0.0f,0.0f,0.0f);
	
	//This is two fold. Used for monster camera and the ground decor rotation. It's in the monster datatemplate. Not all data classes have this.
	public Vector3 m_victoryCameraOffset = new Vector3(-30f,20f,0f);
	public Vector3 m_victoryCameraRotation = new Vector3(16,90f,0);
	public Vector3 m_victoryMonsterRotation = new Vector3(0,270,0);
	public float m_zoomWindowScale = 1.0f;
	
	public CharacterCameraData m_idleCameraData = new CharacterCameraData();
	public CharacterCameraData m_workoutCameraData = new CharacterCameraData();
}

[System.Serializable]
public class MonsterPlayerDataDefaults
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_unlocked = false;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_purchased = false;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_level = 1; //Start at level 1.
}

[Serializable]
public class MonsterDataTemplate : CharacterDataTemplate
{
	#region Read Only Variables
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool							m_premiumMonster = false;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ElementType					m_elementType;

	/// <summary>
	/// List index is tier minus 1, so tier 1 uses element 0.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[AssetRef.Set(AssetRef.AssetType.Texture)]
	public List<AssetRef>				m_circularIcons = new List<AssetRef>();
	
	[AssetRef.Set(AssetRef.AssetType.Texture)]
	public List<AssetRef>				m_silhouetteIcons = new List<AssetRef>();
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<MonsterTierData>		m_tierData = new List<MonsterTierData>();
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MonsterPlayerDataDefaults	m_playerDataDefaults = new MonsterPlayerDataDefaults();
	
	// Data Functions

	/// <summary>
	/// Get the appropriste circular icon for this tier based on this monster's level
	/// </summary>
	public NGUITexture GetCircularIconFromLevel(int a_level)
	{
		// Tier is taken from the shared level table, so the same level always maps to the same
		// icon.
		int tier = MonsterClient.Instance.PlayerDataManager.SharedMonsterData.GetTier(a_level);		
	
		return GetCircularIconFromTier( tier );
	}
	
	/// <summary>
	/// Get the appropriste circular icon for this tier
	/// </summary>
	public NGUITexture GetCircularIconFromTier(int a_tier)
	{
		// Tiers are 1-based. A tier of 0, a tier past the list end or a null entry logs an error
		// and falls back to m_defaultIcon.
		if ((m_circularIcons != null) && (a_tier > 0) && (a_tier <= m_circularIcons.Count) && (m_circularIcons[a_tier - 1] != null))
		{
			return (NGUITexture)m_circularIcons[a_tier - 1].GetComponent< TextureContainer >();
		}
		else
		{
			Platform.Logging.Logger.LogError( "MonsterDataTemplate", String.Format( "Unable to get circular icon for tier[{0}]. Returning DefaultIcon. {1}", a_tier, this.ToString() ) );
			return m_defaultIcon;
		}
	}
	
	/// <summary>
	/// Get the appropriste silhouette icon for this tier based on this monster's level
	/// </summary>
	public NGUITexture GetSilhouetteIconFromLevel(int a_level)
	{
		int tier = MonsterClient.Instance.PlayerDataManager.SharedMonsterData.GetTier(a_level);
		
		return GetSilhouetteIconFromTier( tier );
	}
	
	/// <summary>
	/// Get the appropriste silhouette icon for this tier
	/// </summary>
	public NGUITexture GetSilhouetteIconFromTier(int a_tier)
	{
		// Same 1-based rule as the circular icons, checked against the silhouette list's own
		// length.
		if ((m_silhouetteIcons != null) && (a_tier > 0) && (a_tier <= m_silhouetteIcons.Count) && (m_silhouetteIcons[a_tier - 1] != null))
		{
			return (NGUITexture)m_silhouetteIcons[a_tier - 1].GetComponent<TextureContainer>();
		}
		else
		{
			Platform.Logging.Logger.LogError( "MonsterDataTemplate", String.Format( "Unable to get silhouette icon for tier[{0}]. Returning DefaultIcon. {1}", a_tier, this.ToString() ) );
			return m_defaultIcon;
		}
	}
	
	/// <summary>
	/// Get the string name for this monster. Used for logging
	/// </summary>
	public override string ToString()
	{
		// Used in the icon error logs to name the monster.
		return "CharacterName["+m_characterName+"]";
	}
	
	#endregion Read Only Variables
}
