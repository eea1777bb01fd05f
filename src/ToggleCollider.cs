/*
 * Enables or disables colliders on the source, on the context's targets, or on both, depending on
 * two flags. m_bColliderEnabled is the state applied; the current state is not flipped.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



public class ToggleCollider : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bToggleOwner = true;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bToggleTarget = false;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bColliderEnabled = false;


    public override bool RunCommand( GameActionContext a_context)
    {
        if(a_context == null)
        {
            Logger.LogError("ToggleCollider", "No Context provided for AbilityAction");
            return true;
        }

        if (m_bToggleOwner == true)
        {
            GameObject source = a_context.SourceGameObject;
            // A missing source returns early, so targets are not toggled either, even when
            // m_bToggleTarget is set.
            if (source == null)
            {
                LogAction(a_context, Platform.Logging.LogLevel.Error, "No owner found for context");
                return true;
            }
            MonsterClientUtility.ToggleColliders(source, m_bColliderEnabled);
        }

        if (m_bToggleTarget == true)
        {
            CommandTargetData targetData = a_context.GetDataByType<CommandTargetData>();

            // Missing target data or an empty list leaves every target as it is, without logging.
            if (targetData != null)
            {
                List<GameObject> targets = targetData.GetTargets();

                if (targets != null && targets.Count > 0)
                {
                    foreach (GameObject target in targets)
                    {
                        // Null entries are skipped; every other target gets the same collider
                        // state.
                        if (target == null)
                            continue;

                        MonsterClientUtility.ToggleColliders(target, m_bColliderEnabled);
                    }
                }
            }
        }

        return true;
    }
}
