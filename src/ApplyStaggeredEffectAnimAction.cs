using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that acts like ApplyEffectAnimAction but applies effect in a staggered manner with delay based on distance from effect owner
/// </summary>
public class ApplyStaggeredEffectAnimAction : ApplyEffectAnimAction
{
    /// <summary>
    /// These fields mirror the staggered damage action and drive the same delay rules.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bUseDelayList;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public float m_fSpeed = 5.0f;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public List<StaggeredDelay> m_delayList = new List<StaggeredDelay>();

    public ApplyStaggeredEffectAnimAction()
    {

    }
    /// <summary>
    /// Gets the effect from the owner of the action, and applies it to the target
    /// </summary>
    protected override void ApplyEffectToTarget( GameObject a_pTargetObj, GameObject a_pOwner, GameActionContext a_pContext, Vector3 a_effectLoc )
    {
        // Unlike the base version, a missing effect behavior fails silently instead of logging an
        // error.
        if( a_pContext == null || m_pEffect == null || a_pTargetObj == null )
        {
            return;
        }

        EffectBehavior targetEffectBehavior = a_pTargetObj.GetComponentInChildren<EffectBehavior>();
        if ( targetEffectBehavior == null )
        {
            return;
        }

        // Clone our effect so we don't stomp on its expected target owner and target values
        MonsterEffect pEffect = m_pEffect.Clone();
        pEffect.Owner = a_pOwner;

        // Get our ability data
        AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>();


        // Create an event participant, add the necessary data
        EventParticipant participant = new EventParticipant();

        // Effect system looks for ability data on our participant, so grab it here
        if ( abilityData != null )
        {
            AbilityData abilityIdData = new AbilityData();
            abilityIdData.SetAbilityId( abilityData.GetInstance().Template.AbilityId );
            abilityIdData.Instance = abilityData.GetInstance();
            participant.AddData( abilityIdData );
        }

        // Effect system also looks for the effect and target, so grab it as well
        EffectEventData eventData = new EffectEventData();
        eventData.SetOwner( a_pOwner );
        eventData.SetTarget( a_pTargetObj );
        eventData.SetTargetPosition( a_effectLoc );
        eventData.SetEffect( pEffect );

        participant.AddData( eventData );

        // Check to see if we can apply this effect
        if ( pEffect.TestRequirement( participant ) )
        {
            // Grab the delay for this effect
            float delay = GetDelay( a_pOwner.transform, a_pTargetObj.transform );
            // A negative delay means no range matched or the speed was invalid, and the effect is
            // dropped.
            if ( delay >= 0.0f )
            {
                // Apply our delayed effect 
                targetEffectBehavior.ApplyDelayedEffect( participant, pEffect, delay, true );
            }
        }
    }


    /// <summary>
    /// Calculates delay for target based on distance from source and travel speed of visual effect
    /// </summary>
    protected float GetDelay( Transform a_sourceTransform, Transform a_targetTransform )
    {
        // Same rules as the staggered damage delay: distances rounded to whole units, inclusive
        // ranges, first match wins, -1 when nothing applies.
        float delay = -1.0f;

        if ( a_sourceTransform == null ||
            a_targetTransform == null ||
            m_fSpeed <= 0.0f )
        {
            return delay;
        }

        // Get the distance from source
        float distanceFromSource = (float)Math.Round( Vector3.Distance( a_sourceTransform.position, a_targetTransform.position ), 0 );

        // Are we using delay list, or just going to run some calcs?
        if ( m_bUseDelayList )
        {
            if ( m_delayList == null || m_delayList.Count <= 0 )
            {
                // Bail if there is no delay list
                return delay;
            }
            else
            {
                // Find the range our target falls into and snag that value
                foreach ( StaggeredDelay staggeredDelay in m_delayList )
                {
                    if ( distanceFromSource >= staggeredDelay.m_fMinDistance &&
                        distanceFromSource <= staggeredDelay.m_fMaxDistance )
                    {
                        delay = staggeredDelay.m_fDelay;
                        break;
                    }
                }
            }
        }
        else
        {
            // Calculate time to reach target based solely on distance and speed
            delay = distanceFromSource / m_fSpeed;
        }

        return delay;
    }
}
