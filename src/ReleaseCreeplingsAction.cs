/*
 * Puts the creeplings held in the owner's captured-creeplings data back into the scene at the
 * owner's position, then empties that list.
 */
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ReleaseCreeplingsAction : KeyFrameAction
{
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
            return true;

        GameObject owner = a_context.SourceGameObject;

        ActorData actorData = owner.GetComponent<ActorData>();
        if (actorData != null)
        {
            Transform ownerTransform = owner.transform;
            CapturedCreeplingsData capturedData = actorData.GetDataByType<CapturedCreeplingsData>();
            if (capturedData != null)
            {
                // Each live creepling is detached from its parent, moved to the owner and
                // activated; destroyed entries are skipped.
                foreach (GameObject creepling in capturedData.Creeplings)
                {
                    if (creepling == null)
                        continue;

                    Transform creeplingTransform = creepling.transform;

                    PoolManager.SetObjectParent(creeplingTransform, null);
                    creeplingTransform.position = ownerTransform.position;

                    creepling.SetActive(true);
                    LogAction(a_context, Platform.Logging.LogLevel.Status, "Released " + creepling.name);
                }

                // Clearing the list keeps a later run from releasing the same creeplings again.
                capturedData.Creeplings.Clear();
            }
        }

        return true;
    }
}
