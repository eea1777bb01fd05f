/*
 * Holds coin payout ranges and a list of gift container entries, and picks the entry that applies
 * to a zone, sector and star count.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GiftContainerDataTable : MonoBehaviour
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public CoinGiftData CoinPayoutData = new CoinGiftData();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<GiftContainerDataTableEntry> GiftTableEntries = new List<GiftContainerDataTableEntry>();
	
	/**
	* Get the appropriate gift container info in relation to this zone, sector, and star amount. (chests, saw charms)
	**/
	public GiftContainerDataTableEntry GetGiftContainerData( int a_zone, int a_sector, int a_stars )
	{
		// Among entries with a matching zone and star count whose start sector is at or below
		// a_sector, keeps the one with the highest start sector, and the earliest on a tie. For
		// example, start sectors 1 and 4 with sector 6 pick 4, and sector 3 picks 1. No match
		// gives null.
		GiftContainerDataTableEntry currentEntry = null;
		foreach(var data in GiftTableEntries)
		{
			if(data.m_zone == a_zone && data.m_starAmount == a_stars && data.m_startSector <= a_sector)
			{
				if(currentEntry != null && currentEntry.m_startSector < data.m_startSector)
				{
					currentEntry = data;
				}
				else if(currentEntry == null)
				{
					currentEntry = data;
				}
			}
		}
		
		return currentEntry;
	}
}
