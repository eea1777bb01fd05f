/*
 * Forces a running generation timer to finish for every stored sector numbered m_sector, then
 * saves the timers.
 */
using System;
/// <summary>
/// For completing harvest early if it's running.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ReadySectorHarvestDialogAction : DialogAction
{
	public int m_sector = 0;

	public override void Execute(DialogUIData dialogData)
	{
		
    	foreach (SectorDataInstance data in MonsterClient.Instance.PlayerDataManager.SectorDataMap.Values)
    	{
    		if (data.SectorNumber == m_sector)
			{
				PersistentUseTimer timer = data.GetGenerationTimer();
				// Finished or missing timers are skipped, so running this again changes and saves
				// nothing.
				if (timer != null && !timer.IsDone())
				{
					timer.ForceComplete(true);
					MonsterClient.Instance.PlayerDataManager.SaveTimers();
				}
			}
		}        
	}
}
