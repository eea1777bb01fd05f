/*
 * Looks up what a sector costs to play or retry, and its currency generation settings, from
 * inspector-set lists of inclusive sector-number ranges. The instance overload of GetCost returns
 * 0 while the healer equipment is still locked. Otherwise it picks the retry or play price and
 * hands the sector number to the int overload, which takes the first matching range. Currency
 * generation data is found the same way, by first match in m_generationData.
 */
using UnityEngine;
using System.Collections.Generic;


public class SharedSectorDataTemplate : MonoBehaviour
{
    [System.Serializable]
    public class SectorCostRange
    {
        /// <summary>
        /// Both bounds are inclusive, and where ranges overlap the one earlier in m_costData wins;
        /// for example, ranges 1–5 and 5–9 give sector 5 the first range's prices.
        /// </summary>
        public int start;
        public int end;

        public int playCost;
        public int retryCost;
    }

    public List<SectorCostRange> m_costData = new List<SectorCostRange>();
    public List<SectorCurrencyGenerationData> m_generationData = new List<SectorCurrencyGenerationData>();

    //Public Functions

    public int GetCost(SectorDataInstance a_sector)
    {
        HealingSlotEquipmentBehavior healer = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
        EquipmentDataInstance healerInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(healer);
        if (!healerInstance.Unlocked)
        {
            return 0;
        }

        // A reloaded level, or a sector already Attempted or Completed, counts as a retry, so it
        // is charged retryCost instead of playCost.
        bool retry = MonsterClient.Instance.IsLevelReloaded || a_sector.State == SectorState.Attempted || a_sector.State == SectorState.Completed;
        return GetCost(a_sector.SectorNumber, retry);
    }

    public int GetCost(int a_sectorNumber, bool a_isRetry = false)
    {
        SectorCostRange data = GetDataForSector(a_sectorNumber);
        if( data == null )
        {
            Platform.Logging.Logger.LogError("SectorCostData", "No sector cost data set for sector " + a_sectorNumber);
            // Returning 0 means a sector with no covering range costs nothing; only the log shows
            // that the range is missing.
            return 0;
        }

        return a_isRetry ? data.retryCost : data.playCost;
    }

    //Private Functions

    private SectorCostRange GetDataForSector(int a_sectorNumber)
    {
        foreach (SectorCostRange range in m_costData)
        {
            if (a_sectorNumber >= range.start && a_sectorNumber <= range.end)
            {
                return range;
            }
        }

        return null;
    }

    public SectorCurrencyGenerationData GetCurrencyGenerationData(int a_sectorNumber)
    {
        foreach( SectorCurrencyGenerationData genData in m_generationData )
        {
            if( a_sectorNumber >= genData.m_startSector && a_sectorNumber <= genData.m_endSector )
            {
                return genData;
            }
        }

        Platform.Logging.Logger.LogError("SharedSectorData", "Unable to find CurrencyGenerationData for sector [" + a_sectorNumber + "]");
        return null;
    }

    public SectorCurrencyGenerationData GetCurrencyGenerationData(SectorDataInstance a_sectorDataInstance)
    {
        SectorCurrencyGenerationData returnValue = GetCurrencyGenerationData(a_sectorDataInstance.SectorNumber);
        if( returnValue == null )
        {
            // A miss logs twice: once in the int overload and again here, with the sector instance
            // in the message.
            Platform.Logging.Logger.LogError("SharedSectorDataTemplate", "CurrencyGeneration - Unable to get currency data for Sector - " + a_sectorDataInstance);
        }
        return returnValue;
    }
}
