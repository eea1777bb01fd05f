using System.Collections.Generic;
using UnityEngine;

public class ToggleRendersAnimAction : AnimationAction
{
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bToggleOwner;
    /// <summary>
    /// One state is applied to every object touched; it does not invert the current state.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bEnabledState;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bToggleTarget = true;
      
    public ToggleRendersAnimAction()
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
            GameObject owner = context.SourceGameObject;
            // A missing owner returns from the method and also skips the target loop.
            if ( !owner )
            {
                return;
            }

            MonsterClientUtility.ToggleRendering( owner, m_bEnabledState );
        }

        // Get our target and toggle their render's as well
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
                        // Destroyed or null target entries are skipped so the others are still
                        // toggled.
                        if (!target)
                        {
                            continue;
                        }

                        MonsterClientUtility.ToggleRendering(target, m_bEnabledState);
                    }
                }
            }
        }
    }

    #endregion // Inherited Methods
}
