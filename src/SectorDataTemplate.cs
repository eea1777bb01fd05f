/*
 * Describes one sector as placed in the world: text, scene, scoring, recommendations, preview
 * camera settings and a serialized list of the unlocks it grants. CreateSectorObjectFromState
 * instantiates the map button from the sector type's prefabs according to the progress state.
 * RunUnlocks on the progress side reads the unlock list one kind at a time through
 * GetUnlockDataByType, and OnPostLoad restores the list's element type after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class SectorDataTemplate : MonoBehaviour 
{
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public AssetRef m_sectorTypeDataTemplateRef;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public NGUITextureRef m_sectorTypeObjectiveIconRef;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE), ETLData]
	public string m_sceneName = null;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public LocalizationText m_objectiveDescription;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public int m_speakerId;
	[PropertyFlags(Save =  PropertyFlags.PF_SAVE)]
	public LocalizationText m_objectiveExtendedDescription;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public LocalizationText m_monsterMedalDescription;
	/// <summary>
	/// Holds mixed UnlockData subclasses; GetUnlockDataByType filters them by runtime type.
	/// </summary>
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public SerializedList m_unlocks = new SerializedList(typeof(UnlockData));
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public bool m_loadCaveOnFirstComplete = false;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public float m_victoryScreenDelay = 5.0f;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public MonsterDataTemplate m_forcedMonsterOverride = null;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public DialogDataTemplate m_dialogOnComplete = null;
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public LevelScoringData m_scoringData = new LevelScoringData();
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public SectorObjectiveType m_objectiveType;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public SectorRecommendationData m_recommendationData = new SectorRecommendationData();
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public bool m_hasMonsterMedal = true;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public bool m_hasMapPinOnCompletion = false;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public bool m_fiksuLevelCompleteEvent = false;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public FollowCamera.CameraSettings m_previewModeCameraSettings = new FollowCamera.CameraSettings();
	
	public SectorTypeDataTemplate m_sectorTypeDataTemplate
	{
		get
		{
			// Resolved from the asset reference on every access; null when no reference is set.
			return m_sectorTypeDataTemplateRef != null ? 
				m_sectorTypeDataTemplateRef.GetComponent<SectorTypeDataTemplate >() :
				null;
		}
	}
	
	public NGUITexture m_sectorTypeObjectiveIcon
	{
		get
		{
			return m_sectorTypeObjectiveIconRef == null ? null : (NGUITexture)m_sectorTypeObjectiveIconRef;
		}
	}
	
	/// <summary>
	/// A component's name is its game object's name, so this matches the name ReportScore sends as
	/// the leaderboard key.
	/// </summary>
	[LeaderboardID]
	public string ObjectName
	{
		get
		{
			return gameObject.name;
		}
	}
	
	public GameObject CreateSectorObjectFromState(SectorDataInstance a_dataInstance)
	{
		GameObject mapPiece = null;
		GameObject prefab = null;
		
		// Active and Attempted share the active button, Completed uses the destroyed button, and
		// Disabled and Unlocked use their own prefabs.
		switch(a_dataInstance.State)
		{
		case SectorState.Active:
		case SectorState.Attempted:
		{
			prefab = m_sectorTypeDataTemplate.m_activeButton;
			break;
		}
		case SectorState.Disabled:
		{
			prefab = m_sectorTypeDataTemplate.m_disabledButton;
			break;
		}
		case SectorState.Unlocked:
		{
			prefab = m_sectorTypeDataTemplate.m_unlockedButton;
			break;
		}
		case SectorState.Completed:
		{
			prefab = m_sectorTypeDataTemplate.m_destroyedButton;
			break;
		}
		}
		
		mapPiece = GameObject.Instantiate(prefab) as GameObject;
		
		// Once the medal is unlocked (three or more stars and a medal on this template), the
		// piece's sprite_city child is turned off.
		if(a_dataInstance.UnlockedMonsterMedal){
			UIUtils.SetGameObjectActive(mapPiece, "sprite_city", false);
		}
		
		return mapPiece;
	}
	
	public override string ToString()
	{
		return "SectorDataTemplate - Prefab[" + gameObject + "] : SceneName[" + m_sceneName + "] : ObjectiveType[" + m_objectiveType + "]";
	}
	
	public void OnPostLoad()
	{
		// Keeps the list typed as UnlockData after loading, matching its field initializer.
		m_unlocks.SetListType(typeof(UnlockData));
	}
	
	public List<T> GetUnlockDataByType<T>() where T : UnlockData
	{
		// Returns a new list, in stored order, holding only entries whose runtime type is T or
		// derives from it; null entries never match, and callers get an empty list rather than
		// null when nothing fits.
		List<T> unlockData = new List<T>();
		foreach(object unlock in m_unlocks)
		{
			if(unlock is T)
			{
				unlockData.Add(unlock as T);
			}
		}
		return unlockData;
	}
}
