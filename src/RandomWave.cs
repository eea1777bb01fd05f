/*
 * Holds the weighted choices that a reinforcement wave picks from. Each RandomWave has a drop
 * weight and a list of DropItemData, and each DropItemData gives a drop-data object and an
 * inclusive count range. DropObject finds the prefab to spawn through the ReinforcementDropData
 * component on m_dropData, and returns null when either is missing.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DropItemData
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_dropData = null;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_minDropAmountInc = 1;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_maxDropAmountInc = 1;

	public GameObject DropObject
	{
		get
		{
			if (m_dropData != null)
			{
				ReinforcementDropData drop_data = m_dropData.GetComponent<ReinforcementDropData>();
				if (drop_data != null)
				{
					return drop_data.m_dropPrefab;
				}
			}
			
			return null;
		}
	}
	
	public override string ToString()
	{
		return string.Format("DropItemData - DropData[{0}] : MinDrop[{1}] : MaxDrop[{2}]", m_dropData, m_minDropAmountInc, m_maxDropAmountInc);
	}
}

[System.Serializable]
public class RandomWave
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<DropItemData> m_dropItems = new List<DropItemData>();
	
	/// <summary>
	/// Weight relative to the other RandomWave entries in the same wave; GetWaveDrop flips a
	/// negative value to positive in place.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_dropChance = 1;
	
	public override string ToString()
	{
		string return_string = "RandomWave - DropChance[" + m_dropChance + "] DropItems[";
		foreach (DropItemData data in m_dropItems)
		{
			return_string += data;
		}
		return_string += "]";
		return return_string;
	}
}
