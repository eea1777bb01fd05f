/*
 * Serialized per-sector settings for recommending a team: whether to use them, team size,
 * suggested monsters, minimum level, element and creepling use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
public class SectorRecommendationData
{
	public bool m_useRecommendations;
	
	public int m_numberOfMonsters;
	
	[AssetRef.Set(AssetCategories.GAME_SCRIPT)]
	public List<AssetRef> m_recommendedMonsters = new List<AssetRef>();
	
	public int m_minMonsterLevel;
	
	public ElementType m_useElement;

	public bool m_recommendCreeplingUse = false;
}
