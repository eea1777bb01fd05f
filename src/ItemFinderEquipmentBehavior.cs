using Platform.Logging;
using UnityEngine;

/// <summary>
/// Behavior attached to prefab for item finder equipment.
/// </summary>
public class ItemFinderEquipmentBehavior : EquipmentBehaviorTemplate
{
	public override EquipmentWindow CreateWindow()
	{
		Logger.LogStatus("ItemFinderEquipmentBehavior", "CreateWindow");
		// No window is built for this equipment; callers receive null.
		return null;
	}   
}
