/*
 * Shared look of a kind of sector: its SectorType, one map button prefab per progress state as
 * chosen by SectorDataTemplate.CreateSectorObjectFromState, and a monster medal object.
 */
using UnityEngine;

public class SectorTypeDataTemplate : MonoBehaviour 
{
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public SectorType m_SectorType;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public GameObject m_activeButton;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public GameObject m_unlockedButton;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public GameObject m_disabledButton;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public GameObject m_destroyedButton;
	
	[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
	public GameObject m_monsterMedal = null;
}
