using System;
using UnityEngine;

/// <summary>
/// Marks a sector as unlocked.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class UnlockSectorDialogAction : DialogAction
{
	/// <summary>
	/// Which sector to unlock.
	/// </summary>
	public int m_sector = 0;
	
	/// <summary>
	/// Right now just marks a sector as unlocked.
	/// </summary>
	public override void Execute(DialogUIData dialogData)
	{
		
    	foreach (SectorDataInstance data in MonsterClient.Instance.PlayerDataManager.SectorDataMap.Values)
    	{
    		// Saving happens inside the loop, once per matching sector; with no match, nothing
    		// changes and nothing is saved.
    		if (data.SectorNumber == m_sector)
			{
				data.State = SectorState.Unlocked;
				MonsterClient.Instance.PlayerDataManager.SaveAllSectorData();
			}
		}        
	}
}
