/*
 * Captures minion-tagged targets onto the source actor. Each one is deactivated, reparented under
 * the source's transform and appended to a CapturedCreeplingsData list kept on the actor, which is
 * created on first use. The list is capped at two entries, and the oldest is returned to the pool
 * whenever a new capture pushes it over.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



[PropertyFlagsAttribute(PropertyFlags.PF_PUBLIC)]
public class CaptureCreeplingsAction : KeyFrameAction
{
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
        {
            return true;
        }

        GameObject source = a_context.SourceGameObject;
        ActorData sourceData = source.GetComponent<ActorData>();
        if (sourceData == null)
        {
            return true;
        }

        // The list lives on the actor's data, so captures persist across runs of this action; only
        // the first run adds it.
        CapturedCreeplingsData creeplingsData = sourceData.GetDataByType<CapturedCreeplingsData>();
        if (creeplingsData == null)
        {
            creeplingsData = new CapturedCreeplingsData();
            sourceData.AddData(creeplingsData);
        }

        CommandTargetData targetData = a_context.GetDataByType<CommandTargetData>();
        if (targetData == null)
        {
            return true;
        }

        List<GameObject> targets = targetData.GetTargets();
        if (targets == null || targets.Count == 0)
        {
            return true;
        }

        Transform sourceTransform = source.transform;
        foreach (GameObject target in targets)
        {
            // Null targets and targets without the minion tag are skipped without logging.
            if (target == null || !target.CompareTag(Constants.TAG_MINION))
            {
                continue;
            }

            target.SetActive(false);
            PoolManager.SetObjectParent(target.transform, sourceTransform);

            creeplingsData.Creeplings.Add(target);
            LogAction(a_context, LogLevel.Status, "Captured " + target.name);
            // Trimming from the front evicts the oldest captures first. Example: holding two and
            // capturing a third returns the first to the pool. With four minion targets in one
            // run, only the last two remain.
            while (creeplingsData.Creeplings.Count > 2)
            {
                GameObject creepling = creeplingsData.Creeplings[0];
                creeplingsData.Creeplings.RemoveAt(0);
                MonsterClient.Instance.PoolManager.ReturnObject(creepling);
            }

        }

        return true;

    }


}
