/*
 * Disables the colliders on the owner and its children.
 */
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class RemoveCollider : KeyFrameAction
{
    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null)
            return true;

        GameObject owner = a_pContext.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        //turn off all the colliders in childen, if there are any
        Collider[] colliders = owner.GetComponentsInChildren<Collider>();
        // GetComponentsInChildren without includeInactive skips colliders on inactive objects, so
        // those stay enabled.
        if (colliders.Length > 0)
        {
            foreach (Collider collider in colliders)
            {
                collider.enabled = false;
            }
        }

        return true;
    }
}
