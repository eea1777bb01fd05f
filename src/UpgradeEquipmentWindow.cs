/*
 * Opens the upgrade-equipment window prefab under the UI camera, centered, and passes the
 * equipment to the shared EquipmentWindow setup.
 */
using UnityEngine;

public class UpgradeEquipmentWindow : EquipmentWindow
{
    public static UpgradeEquipmentWindow Open(UpgradeEquipmentBehaviorTemplate a_equipment)
    {
        GameObject windowObject = UIUtils.InstantiateFromString("UI/Cave/UI_UpgradeEquipmentWindow", false);
        UIUtils.AttachToUICamera(windowObject.transform);
        windowObject.transform.localPosition = Vector3.zero;
        UpgradeEquipmentWindow window = windowObject.GetComponent<UpgradeEquipmentWindow>();
        window.Init(a_equipment);
        return window;
    }
    
    /// <summary>
    /// Private, so Open is the way in; it only forwards to the base Init.
    /// </summary>
    private void Init(UpgradeEquipmentBehaviorTemplate a_equipment)
    {
        base.Init(a_equipment);
    }
}
