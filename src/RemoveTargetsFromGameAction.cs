/*
 * Removes every command target from the game. Each target is set to zero health, optionally
 * reported to the game manager as a bypassed death, and then returned to the pool or destroyed,
 * after which the context's target list is emptied.
 */
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

public class RemoveTargetsFromGameAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bNotifyGameManager = true;

    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
            return true;

        GameObject owner = a_context.SourceGameObject;
        if (!owner)
        {
            LogAction(a_context, LogLevel.Error, "No owner found for context");
            return true;
        }

        CommandTargetData d = a_context.GetDataByType<CommandTargetData>(null);
        if (d == null)
        {
            LogAction(a_context, LogLevel.Error, "No target data found in context");
            return true;
        }

        List<GameObject> commandTargets = d.GetTargets();
        if (commandTargets == null || commandTargets.Count == 0)
            return true;

        //remove each of the targets
        foreach (GameObject targetObject in commandTargets)
        {
            // Targets already destroyed are skipped.
            if (!targetObject)
                continue;

            DataCacheBehavior dataCache = targetObject.GetComponent<DataCacheBehavior>();
            if (dataCache && dataCache.ActorData)
            {
                //any setting of health to 0 will only be authoritative on the owner, so empty out the health
                dataCache.ActorData.Health = 0.0f;
            }

            //tell the game manager that we killed/removed this target
            if (m_bNotifyGameManager)
            {
                // Reported before the target is pooled or destroyed, while the object is still
                // intact.
                MonsterClient.Instance.GameManager.OnObjectDeathBypassed(targetObject, owner);
            }

            PoolManager objectPool = MonsterClient.Instance.PoolManager;
            if (objectPool.IsPooledObject(targetObject))
            {
                objectPool.ReturnObject(targetObject);
            }
            else
            {
                // Objects the pool does not own are destroyed at once rather than at the end of
                // the frame, so later steps in this frame no longer see them.
                Object.DestroyImmediate(targetObject);
            }
        }

        //reset the list in context data
        commandTargets.Clear();
        // Storing the emptied list back leaves no removed objects for later actions that read the
        // target data.
        d.SetList(commandTargets);

        return true;
    }
}
