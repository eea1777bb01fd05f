/*
 * Serializable map pin settings: an asset reference to the sector that displays the pin and two
 * objective sprite names. Each is marked PF_SAVE, and a ToString prints all three for logging.
 */
using UnityEngine;

[System.Serializable]
public class MapPinData
{
	public enum MapPinState
	{
		Unlocked,
		Active,
		Removing
	}
	
	[AssetRef.SetAttribute(new int[3]{3, 4, 5})]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public AssetRef m_sectorToDisplayMapPinRef = new AssetRef();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public string m_objectiveSpriteName;
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public string m_objectiveSprite2Name;
	
	public SectorDataTemplate GetSectorToDisplayPin()
	{
		// A null reference gives no sector rather than a failed lookup.
		if(m_sectorToDisplayMapPinRef == null)
		{
			return null;
		}
		
		SectorDataTemplate dataTemp = m_sectorToDisplayMapPinRef.GetComponent<SectorDataTemplate>();
		return dataTemp;
	}
	
	// ToString
	
	public override string ToString()
	{
		string value = "MapPinData - SectorToDisplayPin AssetRef[{0}] ; Objective1SpriteName [{1}] ; Objective2SpriteName [{2}]";
		
		return string.Format(value, m_sectorToDisplayMapPinRef, m_objectiveSpriteName, m_objectiveSprite2Name);
	}
}
