using UnityEngine;
using Platform.Logging;

/**
 * Class Name: PlayGetHitEffectAction
 * Description: This class is used to initiate the get hit particle effects on the targets.
 */
[System.Serializable]
public class PlayGetHitEffectAction : KeyFrameAction
{
    /**
     * Class constructor.
     */
    public PlayGetHitEffectAction()
    {
    }

    /**
     * @fn              RunCommand
     * @brief           This function is used to execute the action.
     * @param           a_context       Game Action Context.
     * @return          BOOL
     */
    public override bool RunCommand(GameActionContext a_context)
    {
        // Validate the context.
        if(a_context != null && a_context.SourceGameObject != null)
        {
            // Validate the actor.
            DamageBehavior behavior = a_context.SourceGameObject.GetComponent<DamageBehavior>();
            // Only looks on the source object itself, not its children.
            if(behavior != null)
            {
                // Execute the action.
                behavior.PlayGetHitEffects();
            }
        }

        return true;
    }
}
