using System;
using UnityEngine;

/// <summary>
/// Goes through the full unlock path for a sector, so the next time the user sees the world map
/// there will be a sector to build.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ActivateSectorDialogAction : DialogAction
{
	/// <summary>
	/// Which sector to unlock.
	/// </summary>
	public int m_sector = 0;

	/// <summary>
	/// Unlocks the sector through the global map manager.
	/// </summary>
	public override void Execute( DialogUIData dialogData )
	{
		foreach( SectorDataInstance data in MonsterClient.Instance.PlayerDataManager.SectorDataMap.Values )
		{
			if( data.SectorNumber == m_sector )
			{
				// The map manager is looked up only when a sector matches; with no
				// GlobalMapManager in the scene, nothing happens.
				GlobalMapManager globalMap = UnityEngine.Object.FindObjectOfType<GlobalMapManager>();
				
				if( globalMap )
				{
					globalMap.UnlockSector( data );
				}
			}
		}
	}
}
