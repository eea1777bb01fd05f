/*
 * Points a homing projectile at the first target in the context's CommandTargetData, after the
 * base setup succeeds. Each failure here returns false. The base RunCommand then logs the failure,
 * returns the pooled object and does not fire.
 */
using System.Collections.Generic;
using UnityEngine;

class FireHomingProjectileAction : FireProjectileActionBase
{
    public override bool InitializeProjectile(ProjectileBehavior behavior, GameActionContext context)
    {
        bool result = base.InitializeProjectile(behavior, context);

        if (!result)
        {
            return false;
        }

        CommandTargetData targetData = context.GetDataByType<CommandTargetData>();

        if (targetData == null)
        {
            LogAction(context, Platform.Logging.LogLevel.Warning, "No target data found in context");
            return false;
        }

        List<GameObject> targets = targetData.GetTargets();

        if (targets == null || targets.Count == 0)
        {
            LogAction(context, Platform.Logging.LogLevel.Warning, "Warning, no targets specified for action");
            return false;
        }

        // Only the first target is used, and any further targets are ignored.
        GameObject target = targets[0];
        if (target == null)
        {
            // A null or destroyed first entry fails the setup just as an empty list does.
            return false;
        }

        behavior.Target = target;

        return true;
    }
}
