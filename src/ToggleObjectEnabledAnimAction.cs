using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggle on/off the game objects of targets
/// </summary>
public class ToggleObjectEnabledAnimAction : AnimationAction
{
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bToggleOwner;
    /// <summary>
    /// Applied through SetActive, so disabling also stops the object's components and children.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bEnabledState;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bToggleTarget = true;
      
    public ToggleObjectEnabledAnimAction()
    {

    }

    #region Inherited Methods

    /// <summary>
    /// Play the action we have scheduled
    /// </summary>
    public override void Play( EventParticipant a_participant )
    {
        if( a_participant == null )
        {
            return;
        }

        // Get our Monster animation data from the event participant
        MonsterAnimationEventData animationData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if( animationData == null )
        {
            return;
        }

        // Ability instance contains our command data, which we need to know who to apply the effect to
        if( animationData.AbilityInstance == null )
        {
            return;
        }

        // Get our context from the instance
        GameActionContext context = animationData.AbilityInstance.Context;
        if( context == null )
        {
            return;
        }

        // Toggle owner
        if ( m_bToggleOwner == true)
        {
            // Get our owner
            GameObject owner = animationData.Owner;
            // A missing owner returns early and the target toggle is skipped too.
            if ( !owner )
            {
                return;
            }

            // The owner here comes from the animation data, unlike the render and collider
            // actions, which use the context's source object.
            owner.SetActive( m_bEnabledState );
        }

        // Get our target and toggle their objects as well
        if (m_bToggleTarget == true)
        {
            CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
            if (targetData != null)
            {
                List<GameObject> targets = targetData.GetTargets();
                if (targets != null && targets.Count > 0)
                {
                    foreach (GameObject target in targets)
                    {
                        if (!target)
                        {
                            continue;
                        }

                        // A target deactivated here will not be found by scene searches that skip
                        // inactive objects until it is turned back on.
                        target.SetActive( m_bEnabledState );
                    }
                }
            }
        }
    }

    #endregion // Inherited Methods
}
