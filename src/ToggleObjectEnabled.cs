/*
 * Activates or deactivates GameObjects: the source when m_bToggleOwner is set, and the context's
 * targets when m_bToggleTarget is set, both to m_bEnabledState. With the defaults, only the
 * targets are affected, and they are deactivated.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



public class ToggleObjectEnabled : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bToggleOwner = false;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bToggleTarget = true;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bEnabledState = false;


    public override bool RunCommand( GameActionContext a_context)
    {
        if(a_context == null)
        {
            Logger.LogError("ToggleObjectEnabled", "No Context provided for AbilityAction");
            return true;
        }

        if (m_bToggleOwner == true)
        {
            GameObject source = a_context.SourceGameObject;
            // A missing source returns early, so targets are not changed either, even when
            // m_bToggleTarget is set.
            if (source == null)
            {
                LogAction(a_context, Platform.Logging.LogLevel.Error, "No owner found for context");
                return true;
            }

            source.SetActive(m_bEnabledState);
        }

        if (m_bToggleTarget == true)
        {
            CommandTargetData targetData = a_context.GetDataByType<CommandTargetData>();
            // Missing target data or an empty list changes nothing and logs nothing.
            if (targetData != null)
            {
                List<GameObject> targets = targetData.GetTargets();
                if (targets != null && targets.Count > 0)
                {
                    foreach (GameObject target in targets)
                    {
                        // Null entries are skipped; every other target is set active or inactive
                        // to the same state.
                        if (target == null)
                            continue;

                        target.SetActive(m_bEnabledState);
                    }
                }
            }
        }
        return true;
    }
}
