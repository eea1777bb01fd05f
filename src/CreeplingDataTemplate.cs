/*
 * Saved data for a creepling character. It extends CharacterDataTemplate with sort order, a
 * tutorial scene, per-rank data, player defaults, lock text, reward and precache asset references,
 * a resource ID, an ownership cap and camera data. CreeplingRankData holds one rank's blueprint,
 * rare piece indices, description, costs and upgrade time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class CreeplingRankData
{
	public NGUITextureRef m_blueprintRef;
	public List<int> m_rareBlueprintPieceIndices;
	public LocalizationText	 m_description;
	public int m_cloneCost;
	public int m_upgradeCost;
	public int m_upgradeTime;
	public int m_premiumReviveCost;
	
	/// <summary>
	/// Null when no blueprint reference is set; otherwise it converts the reference to a texture.
	/// </summary>
	public NGUITexture m_blueprint
	{
		get
		{
			return m_blueprintRef != null ? (NGUITexture)m_blueprintRef : null;
		}
	}
}


[Serializable]
public class CreeplingPlayerDataDefaults
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_unlocked;
	/// <summary>
	/// New player data starts locked at rank 1 unless the saved defaults say otherwise.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_rank = 1;
}

[Serializable]
public class CreeplingDataTemplate : CharacterDataTemplate {

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_sortOrder;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_tutorialSceneName;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<CreeplingRankData> m_ranks;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public CreeplingPlayerDataDefaults m_playerDataDefaults;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText m_lockText;
	
	[AssetRef.Set(AssetTypes.FX)]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AssetRef m_rewardFxObject;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[AssetRef.Set(AssetTypes.PRECACHEABLE)]
	public AssetRef m_precacheObject;


	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[SerializeField] 
	private string m_resourceId;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_maxOwnable = 99;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public CharacterCameraData m_cameraData = new CharacterCameraData();

	public string ResourceId { get { return m_resourceId; } }

	/// <summary>
	/// Resolves the reward effect only after AssetFactory reports the referenced ID as available,
	/// and returns null otherwise.
	/// </summary>
	public GameObject GetRewardFxObject()
	{
		if (AssetFactory.Instance().IsAssetAvailableByRefID(m_rewardFxObject.ID))
			return m_rewardFxObject.GetGameObject();
		return (null);
	}

}
