/*
 * Serialized equipment data shared across items: the equipment templates and, separately,
 * locked-level texts, each pairing a required level with its localized text.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SharedEquipmentDataTemplate : MonoBehaviour 
{
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public List<EquipmentDataTemplate> m_equipmentData = null;

	[PropertyFlags(Save = PropertyFlags.PF_SAVE)] 
	public List<EquipmentLevelUnlockData> m_levelLockedText = null;
}

[System.Serializable]
public class EquipmentLevelUnlockData
{
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public int m_equipmentLockedLevel = 0;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public LocalizationText m_levelLockedText = null;
}
