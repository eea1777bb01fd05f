/*
 * Initializes a projectile either as a homing shot or as a straight wave shot, depending on how
 * far the first command target is from the owner. Close targets are tracked directly. Farther ones
 * get a fixed end point along the attach point's forward direction, plus the owner's team and the
 * wave hit and piercing settings.
 */
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

class FireRangedHomingProjectileAction : FireProjectileActionBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_waveProjectileRange = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_wavePiercingProjectile = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_waveMaxHits = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_onlyAttackEnemies;

    /// <summary>
    /// Targets strictly closer than this distance get a homing shot; at the default of 0 no
    /// distance qualifies, so every shot takes the wave path.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_homingRangeThreshold;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_waveActorsToPierce = new List<ActorType>();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_waveActorsToHit = new List<ActorType>();

    /// <summary>
    /// Returns false when base initialization fails or there is no usable command target. A missing
    /// owner or data cache returns true and leaves the projectile as base initialization set it up.
    /// </summary>
    public override bool InitializeProjectile(ProjectileBehavior behavior, GameActionContext context)
    {
        bool success = base.InitializeProjectile(behavior, context);
        if (!success)
        {
            return false;
        }

        GameObject owner = context.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        CommandTargetData d = context.GetDataByType<CommandTargetData>(null);
        if (d == null)
        {
            LogAction(context, LogLevel.Warning, "No target data found in context");
            return false;
        }

        List<GameObject> commandTargets = d.GetTargets();
        if (commandTargets == null || commandTargets.Count == 0)
        {
            LogAction(context, LogLevel.Warning, "Warning, no targets specified for action");
            return false;
        }

        // Only the first command target is used.
        GameObject target = commandTargets[0];
        if (target == null)
        {
            return false;
        }

        if (Vector3.Distance(target.transform.position, owner.transform.position) < m_homingRangeThreshold)
        {
            behavior.Target = target;
        }
        else
        {
            DataCacheBehavior dataCache = owner.GetComponent<DataCacheBehavior>();

            if (dataCache == null)
            {
                LogAction(context, LogLevel.Error, "Unable to find Data Cache behavior on owner " + owner.name);
                return true;
            }

            // Team stays NONE when the data cache has no team behavior.
            TeamManager.TeamNum teamNum = TeamManager.TeamNum.NONE;
            if (dataCache.TeamBehavior != null)
            {
                teamNum = dataCache.TeamBehavior.m_teamNum;
            }

            //find the attach point
            Transform attachTransform = dataCache.GetTransform(m_sTransformId);
            if (!attachTransform)
            {
                attachTransform = owner.transform;
            }

            //calculate the end position of the enemy fire
            behavior.TargetLocation = attachTransform.position + (m_waveProjectileRange * attachTransform.forward);
            // Clearing Target leaves only the fixed location, m_waveProjectileRange units ahead of
            // the attach point; e.g. a range of 10 from the origin facing +Z ends at (0, 0, 10).
            behavior.Target = null;

            behavior.OwnerTeam = teamNum;
            behavior.OnlyAttackEnemies = m_onlyAttackEnemies;
            behavior.ActorsToHit = m_waveActorsToHit;

            behavior.Piercing = m_wavePiercingProjectile;
            behavior.ActorsToPierce = m_waveActorsToPierce;
            behavior.MaxHits = m_waveMaxHits;
        }
        return true;
    }
}
