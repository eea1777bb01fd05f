using UnityEngine;

/// <summary>
/// Describes the interaction with the global structures.
/// </summary>
public class UpgradeEquipmentBehaviorTemplate : EquipmentBehaviorTemplate
{
    public override EquipmentWindow CreateWindow()
    {
        return UpgradeEquipmentWindow.Open(this);
    }

    public override string BehaviorName()
    {
        // This string must match the behavior class name.
        return "UpgradeEquipmentBehavior";
    }
}
