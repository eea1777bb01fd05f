/*
 * Extends the base projectile setup by choosing a homing target. The animation event's own target
 * is used first, but only if the owner's acquire logic counts it as an enemy; otherwise the first
 * entry of the ability's command target list is used. Setup fails when the base checks fail or no
 * command target can be found, and the base Play then returns the projectile to the pool.
 */
using UnityEngine;

/// <summary>
/// This anim action allows for firing a homing projectile at the current target.
/// </summary>
public class FireHomingProjectileAnimAction : FireProjectileAnimAction
{
    /// <summary>
    /// Holds the first command target from the most recent setup, and keeps it between calls on the
    /// same action.
    /// </summary>
    private GameObject m_target = null;

    /// <summary>
    /// Initializes the projectile's target before firing
    /// </summary>
    /// <param name="a_behavior">Projectile</param>
    /// <param name="a_participant">Owner's participant</param>
    public override bool InitializeProjectile(ProjectileBehavior a_behavior, EventParticipant a_participant)
    {
        if (!base.InitializeProjectile(a_behavior, a_participant))
        {
            return false;
        }

        MonsterAnimationEventData data = a_participant.GetDataByType<MonsterAnimationEventData>();
        if (data == null)
        {
            return false;
        }

        GameObject owner = data.Owner;
        if (owner == null)
        {
            return false;
        }

        AcquireTargetBehavior acquireTargetBehavior = owner.GetComponent<AcquireTargetBehavior>();
        // Needs both an AcquireTargetBehavior on the owner and an enemy verdict; if either is
        // missing, the method falls through to the command targets.
        if (data.Target && acquireTargetBehavior && acquireTargetBehavior.m_pAcquireLogic.IsEnemy(data.Target))
        {
            a_behavior.Target = data.Target;
            return true;
        }

        if (data.AbilityInstance == null)
        {
            return false;
        }

        GameActionContext context = data.AbilityInstance.Context;
        if (context == null)
        {
            return false;
        }

        CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
        if (targetData == null)
        {
            return false;
        }

        System.Collections.Generic.List<GameObject> targetList = targetData.GetTargets();
        if (targetList == null || targetList.Count == 0)
        {
            return false;
        }

        m_target = targetList[0];
        if (m_target == null)
        {
            return false;
        }

        // A first target that is not an enemy still returns true, so the projectile fires without
        // Target being assigned here.
        if (acquireTargetBehavior && m_target
            && acquireTargetBehavior.m_pAcquireLogic.IsEnemy(m_target))
        {
            a_behavior.Target = m_target;
        }
        return true;
    }
}
