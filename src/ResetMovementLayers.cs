/*
 * Resets the movement layers of the first MoveToBehavior found on the owner or its children, if
 * there is one.
 */
using UnityEngine;

[PropertyFlags( PropertyFlags.PF_PUBLIC )]
public class ResetMovementLayers : KeyFrameAction
{
    public override bool RunCommand(GameActionContext a_context)
    {
        GameObject owner = a_context.SourceGameObject;

        if (owner == null)
            return true;

        MoveToBehavior moveToBehavior = owner.GetComponentInChildren<MoveToBehavior>();
        if (moveToBehavior)
        {
            moveToBehavior.ResetMovementLayers();
        }

        return true;
    }
}
