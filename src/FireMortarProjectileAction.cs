/*
 * Sets up a mortar shot on an arc projectile. It aims at the first command target, or at the
 * command position when there is no target. It builds the impact layer mask from a configured list
 * and can widen the area of effect by the caster's shield count. It can also move the caster's
 * shield projectiles onto the projectile's own ShieldProjectileManager. Every path that gets past
 * the early returns ends by forcing a single non-piercing hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireMortarProjectileAction : FireProjectileActionBase
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bAttachShieldProjectiles;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bExpandAOE;

    /// <summary>
    /// This amount is added to the area of effect once for each shield the caster holds. With the
    /// default of 5 and 3 shields, the AOE grows by 15.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_fRadiusIncreasePerCount = 5.0f;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bUseStaggeredEffect;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<StaggeredDelay> m_delayList = new List<StaggeredDelay>();

    /// <summary>
    /// By default only the actor layer is listed.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<ValidLayers> m_impactLayers = new List<ValidLayers> {ValidLayers.ACTOR_LAYER};

    public override bool InitializeProjectile(ProjectileBehavior a_behavior, GameActionContext a_context)
    {
        bool result = base.InitializeProjectile(a_behavior,a_context);

        if (!result)
        {
            return false;
        }

        GameObject owner = a_context.SourceGameObject;
        if (!owner)
        {
            // A missing owner or data cache still returns true, so the projectile fires with only
            // the base setup.
            return true;
        }

        DataCacheBehavior cache = owner.GetComponentInChildren<DataCacheBehavior>();
        if (cache == null)
        {
            LogAction(a_context, Platform.Logging.LogLevel.Error, "Unable to find Data Cache behavior on owner " + owner.name);
            return true;
        }

        Transform spawnPos = cache.GetTransform(m_sTransformId);
        if (!spawnPos)
        {
            spawnPos = owner.transform;
        }

        bool targetingSet = false;
        CommandTargetData targetData = a_context.GetDataByType<CommandTargetData>();
        // A target takes priority over a position. If neither is present, Target and
        // TargetLocation keep their current values.
        if (targetData != null && targetData.GetTargets() != null && targetData.GetTargets().Count > 0)
        {
            // The first entry is used as it is, and assigning it counts as setting the target even
            // if that entry is null.
            a_behavior.Target = targetData.GetTargets()[0];
            targetingSet = true;
        }

        if (!targetingSet)
        {
            CommandPositionData posData = a_context.GetDataByType<CommandPositionData>();
            if (posData != null)
            {
                a_behavior.TargetLocation = posData.TargetPosition;
            }
        }

        ShieldProjectileManager shieldManager = owner.GetComponent<ShieldProjectileManager>();
        ArcProjectileBehavior arcProjectile = a_behavior as ArcProjectileBehavior;

        if (arcProjectile)
        {
            // A false setting does not clear UseStaggeredEffect. The projectile keeps whatever
            // value it already had.
            if (m_bUseStaggeredEffect)
            {
                arcProjectile.UseStaggeredEffect = m_bUseStaggeredEffect;
            }

            if (m_impactLayers.Count > 0)
            {
                // The mask starts with bit 0 set, so bit 0 is always in it. Each listed layer ORs
                // in its own bit, so listing the actor and obstacle layers gives 1 | (1 <<
                // ACTOR_LAYER) | (1 << OBSTACLE_LAYER). An empty list leaves ImpactMask as it was.
                int impact = 1;
                foreach (var l in m_impactLayers)
                {
                    switch (l)
                    {
                        case ValidLayers.COLLISION_LAYER:
                            impact |= 1 <<  Constants.COLLISION_LAYER;
                            break;
                        case ValidLayers.ACTOR_LAYER:
                            impact |= 1 << Constants.ACTOR_LAYER;
                            break;
                        case ValidLayers.OBSTACLE_LAYER:
                            impact |= 1 << Constants.OBSTACLE_LAYER;
                            break;
                        case ValidLayers.HITBOX_LAYER:
                            impact |= 1 << Constants.HITBOX_LAYER;
                            break;
                        case ValidLayers.TARGET_LAYER:
                            impact |= 1 << Constants.TARGET_LAYER;
                            break;
                        case ValidLayers.AERIAL_LAYER:
                            impact |= 1 << Constants.AERIAL_LAYER;
                            break;
                        case ValidLayers.UNDERGROUND_LAYER:
                            impact |= 1 << Constants.UNDERGROUND_LAYER;
                            break;
                        case ValidLayers.UNDERGROUND_AND_GROUND_LAYER:
                            // This one entry adds both the underground bit and the actor bit.
                            impact = impact | (1 << Constants.UNDERGROUND_LAYER) | (1 << Constants.ACTOR_LAYER);
                            break;
                        case ValidLayers.FODDER_LAYER:
                            impact |= 1 << Constants.FODDER_LAYER;
                            break;
                        case ValidLayers.MOVEMENT_TRANSITION_LAYER:
                            impact |= 1 << Constants.MOVEMENT_TRANSITION_LAYER;
                            break;
                        // Any other value adds no bit.
                        default:
                            break;
                    }
                }
                arcProjectile.ImpactMask = impact;
            }
        }

        if (shieldManager)
        {
            // The growth is added to the projectile's current AOE rather than replacing it. With a
            // radius step of 5 and 4 shields, an AOE of 10 becomes 30.
            if (m_bExpandAOE && arcProjectile && arcProjectile)
            {
                // get the number of shields the caster has, we will use that and expand the mortar based on the factor of the cvar, default is 5
                int sheildCount = shieldManager.ShieldCount;
                float aoeIncrease = m_fRadiusIncreasePerCount * sheildCount;
                arcProjectile.AOE += aoeIncrease;
            }

            // This manager belongs to the projectile object itself, not to the caster.
            ShieldProjectileManager targetShieldManager = a_behavior.gameObject.GetComponent<ShieldProjectileManager>();
            if (m_bAttachShieldProjectiles && targetShieldManager && shieldManager.ShieldCount > 0)
            {
                ShieldProjectileBehavior projectile = targetShieldManager.ShieldFull ? null : shieldManager.RemoveProjectile();
                // Moving stops when the caster runs out or the projectile's shield is full. A
                // shield is only taken from the caster while the projectile has room for it.
                while (projectile != null && !targetShieldManager.ShieldFull)
                {
                    if (projectile)
                    {
                        // An entry that Unity reports as destroyed has already been taken from the
                        // caster, but it is not added to the projectile.
                        targetShieldManager.AddProjectile(projectile);
                    }
                    projectile = targetShieldManager.ShieldFull ? null : shieldManager.RemoveProjectile();
                }
                // Shields that did not fit on the projectile are cleared from the caster as well.
                // Attaching therefore leaves the caster with no active shields.
                if (shieldManager.ShieldCount > 0)
                {
                    // un-activate all shield projectiles, the instance will "exist" but not actually do anything
                    shieldManager.ClearProjectiles();
                }
            }
        }

        // These are set last, so they override any piercing or hit limit set by the base class.
        a_behavior.Piercing = false;
        a_behavior.MaxHits = 1;

        return true;
    }
}
