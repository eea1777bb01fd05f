/*
 * Shows or hides rendering on the source, on the context's targets, or on both, through
 * MonsterClientUtility.ToggleRendering. m_bEnabledState is the state applied, not a flip. With the
 * defaults, only the targets are affected, and they are hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



public class ToggleRenders : KeyFrameAction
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
            Logger.LogError("ToggleRenders", "No Context provided for AbilityAction");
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
            MonsterClientUtility.ToggleRendering(source, m_bEnabledState);
        }

        if (m_bToggleTarget == true)
        {
            CommandTargetData data = a_context.GetDataByType<CommandTargetData>();

            // Missing target data or an empty list changes nothing and logs nothing.
            if (data != null)
            {
                List<GameObject> targets = data.GetTargets();
                if (targets != null && targets.Count > 0)
                {
                    foreach (GameObject target in targets)
                    {
                        // Null entries are skipped; every other target gets the same rendering
                        // state.
                        if (target == null)
                            continue;

                        MonsterClientUtility.ToggleRendering(target, m_bEnabledState);
                    }
                }
            }
        }
        return true;
    }
}
