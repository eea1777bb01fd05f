/*
 * Serialized integer weights, one per recommendation kind, matching the text lists in
 * SectorRecommendationDataText.
 */
using System;
using UnityEngine;

[Serializable]
[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
public class SectorRecommendationDataWeights
{
	public int m_numMonstersWeight;
	
	public int m_avgLevelWeight;
	
	public int m_monsterChoiceWeight;
	
	public int m_elementWeight;
	
	public int m_creeplingWeight;
	
	public int m_alwaysAvailableWeight;
}
