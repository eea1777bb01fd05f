/*
 * Cancels the ability instance carried in the action context and forces its cooldown to start. It
 * reads the ability data and any multi-state data from the context, and hands the multi-state data
 * to Cancel.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;



public class CancelAbility : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bActivateCooldown = true;

    private static string SUBSYSTEM = "CancelAbility";

    public override bool RunCommand( GameActionContext a_context)
    {
        if(a_context == null)
        {
            Logger.LogError(SUBSYSTEM, "No Context provided for AbilityAction");
            // Every exit returns true, so a missing context or missing ability data is only
            // logged.
            return true;
        }

        AbilityInstanceActionData abilityInstanceData = a_context.GetDataByType<AbilityInstanceActionData>();
        if (abilityInstanceData == null || abilityInstanceData.Instance == null)
        {
            Logger.LogError(SUBSYSTEM, "No ability data found in context");
            return true;
        }

        // Multi-state data may be absent, and it is passed to Cancel as fetched, even when null.
        MultiStateAbilityData multiStateData = a_context.GetDataByType<MultiStateAbilityData>();

        // The override flag is set first, so it is already in place when Cancel runs.
        abilityInstanceData.Instance.OverrideStartCooldown = true;
        abilityInstanceData.Instance.Cancel(true, multiStateData);
        return true;
    }
}
