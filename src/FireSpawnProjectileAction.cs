/*
 * Sets up spawn projectiles so they head for the position carried in the command context.
 */
using Platform.Logging;
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC )]
public class FireSpawnProjectileAction : FireProjectileActionBase
{
    /// <summary>
    /// Only a SpawnProjectileBehavior with CommandPositionData in the context gets a target
    /// location; other behaviors keep what base initialization set. A missing owner or data cache
    /// returns true before that step, so the location stays unset.
    /// </summary>
    public override bool InitializeProjectile(ProjectileBehavior a_behavior, GameActionContext a_context)
    {
        bool success = base.InitializeProjectile(a_behavior, a_context);
        if (!success)
        {
            return false;
        }

        GameObject owner = a_context.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        //find the attach point
        DataCacheBehavior dataCache = owner.GetComponentInChildren<DataCacheBehavior>();
        if (dataCache == null)
        {
            LogAction(a_context, LogLevel.Error, "Unable to find Data Cache behavior on owner " + owner.name);
            return true;
        }

        Transform attachTransform = dataCache.GetTransform(m_sTransformId);
        if (!attachTransform)
        {
            attachTransform = owner.transform;
        }

        SpawnProjectileBehavior spawner = a_behavior as SpawnProjectileBehavior;
        if (spawner)
        {
            CommandPositionData c = a_context.GetDataByType<CommandPositionData>(null);
            if (c != null)
            {
                spawner.TargetLocation = c.TargetPosition;
            }
        }

        return true;
    }
}
