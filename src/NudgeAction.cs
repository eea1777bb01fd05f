using UnityEngine;
using Platform.Logging;

/// <summary>
/// Moving the source object by a relative offset; the offset used here is Vector3.zero.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
/**
 * Nudge action is to tell the monster (source) object to move relative to where it is.
 * It currently applies a zero offset to the object's position.
 */
public class NudgeAction : KeyFrameAction
{
    public NudgeAction()
    {
    }
    
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null) return true;

        GameObject a_gameObjectToMove = a_context.SourceGameObject;

        if (!a_gameObjectToMove)
            return true;

        // Adding Vector3.zero leaves the position unchanged.
        a_gameObjectToMove.transform.position = a_gameObjectToMove.transform.position + Vector3.zero;

        return true;
    }
}
