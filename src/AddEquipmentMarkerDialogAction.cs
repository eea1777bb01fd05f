using System;
using UnityEngine;

/// <summary>
/// Adds a FloatingMarker to the given equipment.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AddEquipmentMarkerDialogAction : DialogAction
{
	/// <summary>
	/// The equipment to mark - make sure it's in the DialogManager's unpredetermined list.
	/// </summary>
	public GameObject m_equipment = null;
	
	/// <summary>
	/// Offset to apply to marker from the base of the equipment.
	/// </summary>
	public Vector3 m_offset;
	
	/// <summary>
	/// Get the equipment, add the marker.
	/// </summary>
	public override void Execute(DialogUIData dialogData)
	{
		if( m_equipment == null )
		{
			Platform.Logging.Logger.LogWarning("Dialog", "UnlockEquipmentDialogAction - no equipment set");
			return;
		}
		
		EquipmentDataInstance data = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_equipment.GetComponent<EquipmentBehaviorTemplate>());	
		GameObject equipment = MonsterClient.Instance.CaveMan.GetEquipmentFromData(data);
		
		// The marker is placed relative to the equipment's base; the null third argument is passed
		// through unchanged.
		FloatingMarker.Create( equipment, m_offset, null );
	}
}
