/*
 * Serialized data shared by all creeplings: per-rank display and blueprint settings, the creepling
 * character templates, a locked color and a full-prize text.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[PropertyFlags( Save = PropertyFlags.PF_SAVE )]
public class SharedCreeplingRankData
{
	public int m_blueprintPiecesWide;
	
	public int m_blueprintPiecesTall;
	
	public LocalizationText m_rankMedalText = null;

	public string m_rankColorTag = null;
	
	public NGUITexture m_blueprintIcon = null;
	
	public NGUITexture m_portraitOutlineIcon = null;

	/// <summary>
	/// A rank's blueprint is a grid of pieces, so 3 wide by 2 tall gives 6.
	/// </summary>
	public int TotalBlueprintPieces
	{
		get { return this.m_blueprintPiecesTall * this.m_blueprintPiecesWide; }
	}
}

[System.Serializable]
public class SharedCreeplingDataTemplate : MonoBehaviour 
{
	[PropertyFlags( Save = PropertyFlags.PF_SAVE )]
	public List< SharedCreeplingRankData > m_rankData;

	[PropertyFlags( Save = PropertyFlags.PF_SAVE )]
	public List< CharacterDataTemplate > m_dataTemplates;

	[PropertyFlags( Save = PropertyFlags.PF_SAVE )]
	public Color m_lockedColor;

	[PropertyFlags( Save = PropertyFlags.PF_SAVE )]
	public LocalizationText m_fullPrizeText;
}
