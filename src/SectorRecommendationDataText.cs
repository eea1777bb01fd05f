/*
 * Serialized sets of localized recommendation texts, one list per kind: team size, monster choice,
 * level, element, creeplings and always-available text. Element and creepling entries pair each
 * text with the element or creepling asset it refers to, unlike the plain text lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
public class SectorRecommendationDataText
{
	[Serializable]
	public class ElementRecommendationData
	{
		[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
		public LocalizationText m_elementText;
		
		[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
		public ElementType m_associatedElement;
	}

	public List<LocalizationText> m_recNumMonstersText = new List<LocalizationText>();
	public List<LocalizationText> m_recMonstersText = new List<LocalizationText>();
	public List<LocalizationText> m_recLevelText = new List<LocalizationText>();
	public List<ElementRecommendationData> m_recElementText = new List<ElementRecommendationData>();

	[Serializable]
	public class CreeplingRecommendationData
	{
		[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
		public LocalizationText m_creeplingText;
		
		[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
		[AssetRef.Set(AssetCategories.GAME_SCRIPT)]
		public AssetRef m_associatedCreepling;
	}
	
	public List<CreeplingRecommendationData> m_recCreeplingsText = new List<CreeplingRecommendationData>();
	public List<LocalizationText> m_alwaysAvailableText = new List<LocalizationText>();
}
