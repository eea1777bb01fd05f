/*
 * Snaps the camera onto the monster through the monster actor view, logging an error and doing
 * nothing when the client instance or the view is missing. The context is used only for logging.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;



[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class SnapCameraToMonster : KeyFrameAction
{
    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (MonsterClient.Instance == null)
        {
            LogAction( a_pContext, Platform.Logging.LogLevel.Error, "Instance not found!");
            return true;
        }

        if (MonsterClient.Instance.MonsterActorView == null)
        {
            LogAction( a_pContext, Platform.Logging.LogLevel.Error, "Actor View Is Null");
            return true;
        }

        MonsterClient.Instance.MonsterActorView.SnapCameraOnMonster();
        return true;
    }
}
