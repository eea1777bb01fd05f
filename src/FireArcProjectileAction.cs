/*
 * Aims an arc projectile at the reticle object carried in the context and limits it to one
 * non-piercing hit. This runs after the base class setup and is called from the base RunCommand
 * before the projectile is fired.
 */
using Platform.Logging;
using UnityEngine;

public class FireArcProjectileAction : FireProjectileActionBase
{
    public override bool InitializeProjectile(ProjectileBehavior a_behavior, GameActionContext a_context)
    {
        bool bResult = base.InitializeProjectile(a_behavior, a_context);

        if (!bResult)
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
            LogAction(a_context, LogLevel.Error, "Unable to find Data Cache behavior on owner " + owner.name);
            return true;
        }

        Transform spawnPos = cache.GetTransform(m_sTransformId);
        if (!spawnPos)
        {
            spawnPos = owner.transform;
        }

        // get the reticle position
        ReticleActionData reticleData = a_context.GetRequiredDataByType<ReticleActionData>();

        // GetRequiredDataByType is relied on here to return reticle data. The result is used
        // without a null check.
        a_behavior.Target = reticleData.ReticleObject;

        a_behavior.Piercing = false;
        a_behavior.MaxHits = 1;

        ArcProjectileBehavior arcProjectile = a_behavior as ArcProjectileBehavior;
        if (arcProjectile)
        {
            // For arc projectiles the target is removed when the projectile hits. The context's
            // reference is then cleared, so only the projectile still refers to the reticle
            // object.
            arcProjectile.RemoveTargetOnImpact = true;

            // don't want to delete this :p
            reticleData.ReticleObject = null;
        }

        return true;
    }
}
