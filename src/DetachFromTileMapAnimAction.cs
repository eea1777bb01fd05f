using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This Action will detach the targeted enemy and/or the owner from the Tilemap, stopping tracking of said entity for Tilemap-based calculations.
/// </summary>
public class DetachFromTileMapAnimAction : AnimationAction
{
    /// <summary>
    /// Owner and target detaching are independent, and either or both can run in one play.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bDetachTarget;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bDetachOwner = true;

    public DetachFromTileMapAnimAction()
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

        // Ability instance contains our command data, which we need to know who to apply the detach to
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

        // Detach our owner
        if( m_bDetachOwner == true)
        {
            // Get our owner
            GameObject owner = context.SourceGameObject;
            // A missing owner returns from the whole method, so targets are not detached even when
            // m_bDetachTarget is set.
            if( !owner )
            {
                return;
            }

            MonsterClientUtility.DetachFromTilemap( owner );
        }

        // Get our targets and detach them as well
        if (m_bDetachTarget == true)
        {
            CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
            if (targetData != null)
            {
                List<GameObject> targets = targetData.GetTargets();
                if (targets != null && targets.Count > 0)
                {
                    foreach (GameObject target in targets)
                    {
                        // Destroyed or null entries are skipped so the remaining targets are still
                        // detached.
                        if (!target)
                        {
                            continue;
                        }

                        MonsterClientUtility.DetachFromTilemap(target);
                    }
                }
            }
        }
    }

    #endregion // Inherited Methods
}
