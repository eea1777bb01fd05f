/*
 * Counts the shield projectiles held by the source object's ShieldProjectileManager, optionally
 * stores that count in the action context, and optionally clears the shields afterwards.
 * InitializeAction must run first: it hashes the configured id once, and RunCommand publishes the
 * count only under a positive hash.
 */
using System;
using Platform.Logging;
using UnityEngine;
using Random = UnityEngine.Random;

public class ConsumeShieldProjectile : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_consumeCountTimelineId = string.Empty;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bRemoveAllProjectiles = true;

    protected int m_iHashedTimelineId;

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        if (!string.IsNullOrEmpty(m_consumeCountTimelineId))
        {
            m_iHashedTimelineId = ExtendedContextData.GenerateID(m_consumeCountTimelineId);
            // The string is dropped once hashed. A repeated InitializeAction then sees an empty id
            // and keeps the existing hash.
            m_consumeCountTimelineId = null;
        }
    }

    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null)
        {
            return true;
        }

        GameObject owner = a_pContext.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        ShieldProjectileManager shieldManager = owner.GetComponent<ShieldProjectileManager>();

        if (shieldManager == null)
        {
            LogAction(a_pContext, LogLevel.Error, "counting shield projectiles on " + owner.name + " that doesn't have a ShieldProjectileManager");
            // A missing manager is the only case that returns false. A null context or a missing
            // owner returns true without doing anything.
            return false;
        }

        int shieldCount = shieldManager.ShieldCount;

        // With no id configured the hash stays 0, so nothing is published.
        if (m_iHashedTimelineId > 0)
        {
            CountContextData countContext = new CountContextData();
            countContext.Count = shieldCount;
            a_pContext.AddExtendedData(m_iHashedTimelineId, countContext);
        }

        if (m_bRemoveAllProjectiles)
        {
            // Clearing happens after the count is read, so the stored count holds the shield total
            // from before removal.
            shieldManager.ClearProjectiles();
        }

        return true;
    }
}
