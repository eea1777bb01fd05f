using System.Collections.Generic;
using UnityEngine;

public class ToggleColliderAnimAction : AnimationAction
{
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bToggleTarget;
    /// <summary>
    /// One value sets the state for both owner and targets; this is a set, not a flip.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bColliderEnabled;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bToggleOwner = true;
    public ToggleColliderAnimAction()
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
        if( m_bToggleOwner == true )
        {
            // Get our owner
            GameObject owner = context.SourceGameObject;
            // A missing owner ends the whole method, so no targets are toggled either.
            if( !owner )
            {
                return;
            }

            MonsterClientUtility.ToggleColliders( owner, m_bColliderEnabled );
        }

        // Get our target and toggle their collider's as well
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
                        // Null or destroyed targets are skipped without stopping the loop.
                        if (!target)
                        {
                            continue;
                        }

                        MonsterClientUtility.ToggleColliders(target, m_bColliderEnabled);
                    }
                }
            }
        }
    }

    #endregion // Inherited Methods
}
