/*
 * Tells the source object's TornadoBehavior to jettison its objects. The component is looked up
 * only on the source itself, not its children, and every path returns true.
 */
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Jettison Tornado Objects.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class JettisonTornadoObjects : KeyFrameAction
{
    public JettisonTornadoObjects()
    {
    }

    public override bool RunCommand(GameActionContext a_context)
    {
        // Validate.
        if (a_context == null) return true;

        GameObject a_actor = a_context.SourceGameObject;

        if (a_actor != null)
        {
            TornadoBehavior torb = a_actor.GetComponent<TornadoBehavior>();
            if (torb == null) return true;

            torb.JettisonObjects();
        }

        return true;
    }
}
