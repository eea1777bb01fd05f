/*
 * Turns an actor's AI logic, its movement, or both on or off as a keyframe action: RunCommand
 * applies m_enabled to the AILogicBehavior on the context's source object, and Stop applies the
 * opposite value.
 */
using UnityEngine;

public class ModifyAILogicAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_enabled;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_modifyMovement = false;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_modifyLogic = false;

    public ModifyAILogicAction() { ; }

    /// <summary>
    /// A missing context or source object is logged as an error, a missing AILogicBehavior only as
    /// a warning; each failure returns null.
    /// </summary>
    protected AILogicBehavior GetAILogicBehaviorFromContext(GameActionContext a_context)
    {
        if (a_context == null)
        {
            Platform.Logging.Logger.LogError("Actions", "Invalid context");
            return null;
        }
        GameObject target = a_context.SourceGameObject;
        if (target == null)
        {
            Platform.Logging.Logger.LogError("Actions", "No owner found for context");
            return null;
        }
        AILogicBehavior aiLogicBehavior = target.GetComponent<AILogicBehavior>();
        if (aiLogicBehavior == null)
        {
			Platform.Logging.Logger.LogWarning("Actions", "No AILogicBehavior found on owner");
            return null;
        }
        return aiLogicBehavior;
    }

    protected void ApplyAction(GameActionContext a_context, bool a_undo)
    {
        AILogicBehavior targetAI = GetAILogicBehaviorFromContext(a_context);
        if (targetAI != null)
        {
            // Undo inverts the flag: with m_enabled false and m_modifyMovement set, RunCommand
            // disables movement and Stop re-enables it.
            bool enabled = a_undo ? !m_enabled : m_enabled;
            if (m_modifyLogic)
            {
                targetAI.EnableLogic(enabled);
            }
            if (m_modifyMovement)
            {
                targetAI.EnableMovement(enabled);
            }
        }
    }

    /**
     *  Command API
     */
    public override bool RunCommand(GameActionContext a_context)   
    {
        ApplyAction(a_context, false);
        // Reports success even when no AILogicBehavior was found.
        return true;
    }

    public override void Stop(GameActionContext a_context)
    {
        ApplyAction(a_context, true);
    }
}
