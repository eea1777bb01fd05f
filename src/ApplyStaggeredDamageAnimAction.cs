using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies damage like regular action, but with a delay depending on the distance target is from the owner
/// </summary>
public class ApplyStaggeredDamageAnimAction : ApplyDamageAnimAction
{
    /// <summary>
    /// The event is only posted when m_bPostEventToTarget is set; otherwise this value is unused.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public Events m_eDamageEvent;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bPostEventToTarget;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bUseDelayList;
    /// <summary>
    /// Speed is in world units per second; zero or negative makes GetDelay return -1 and every
    /// target is skipped.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public float m_fSpeed = 5.0f;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public List<StaggeredDelay> m_delayList = new List<StaggeredDelay>();

    public ApplyStaggeredDamageAnimAction()
    {

    }

    #region Inherited Methods

    /// <summary>
    /// Play the action we have scheduled
    /// </summary>
    public override void Play(EventParticipant a_participant)
    {
        if (a_participant == null)
        {
            return;
        }

        // Get our Monster animation data from the event participant
        MonsterAnimationEventData animationData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if (animationData == null)
        {
            return;
        }

        // Ability instance contains our command data, which we need to know who to apply the effect to
        if (animationData.AbilityInstance == null)
        {
            return;
        }

        // Get our context from the instance
        GameActionContext context = animationData.AbilityInstance.Context;
        if (context == null)
        {
            return;
        }

        // Get our owner
        GameObject owner = context.SourceGameObject;
        if (!owner)
            return;

        // Get our target data from context if we are actually a character action
        CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
        if (targetData == null)
        {
            return;
        }

        // Get all character targets
        List<GameObject> targets = targetData.GetTargets();
        if (targets == null || targets.Count == 0)
        {
            return;
        }

        // Create effect we'll apply to our element
        MonsterEffect pEffect = new MonsterEffect();

        // Add post event result
        PostEventResult postEvent;        
        if (m_bPostEventToTarget)
        {
            postEvent = new PostEventResult();
            postEvent.m_bPostToTarget = m_bPostEventToTarget;
            postEvent.m_eEvent = m_eDamageEvent;
            pEffect.AddResult(postEvent);
        }  

        // Add our damage result
        pEffect.AddResult(m_pDamageResult);
        pEffect.Duration = m_fDuration;
        // The id is generated once on the template before cloning, so every target's copy shares
        // it.
        pEffect.GenId(false);

        // We will only apply this to one target, since we don't support
        // radial effects in the editor
        pEffect.m_eEffectType = MonsterEffect.EffectType.ET_SINGLE_TARGET;

        // If the client set a dureation, set the duration type
        if ( m_fDuration > 0.0 )
        {
            // Any positive duration makes the effect limited; zero or negative makes it instant.
            pEffect.m_eDurationType = MonsterEffect.DurationType.DT_LIMITED;
        }
        else
        {
            pEffect.m_eDurationType = MonsterEffect.DurationType.DT_INSTANT;
        }

        // Get our ability data
        AbilityInstanceActionData abilityData = context.GetDataByType<AbilityInstanceActionData>();

        // Apply the delayed damage to all the targets
        Transform ownerTransform = owner.transform;
        // Null targets and targets without an effect behavior are skipped so one bad entry does
        // not stop the rest.
        foreach (GameObject target in targets)
        {
            if( !target )
                continue;

            EffectBehavior targetEffectBehavior = target.GetComponentInChildren<EffectBehavior>();
            if(targetEffectBehavior == null )
            {
                continue;
            }

            // Clone our effect so we don't stomp on its expected target owner and target values
            MonsterEffect pNewEffect = pEffect.Clone();            

            // The effect system reads the ability, the effect and its target from the participant
            EventParticipant participant = ApplyTargetEffectAction.NewEffectParticipant(owner, target, pNewEffect, abilityData);
            
            // Grab delay
            float delay = GetDelay( ownerTransform, targetEffectBehavior.transform );
            // A negative delay marks "no delay found"; that target gets no damage at all.
            if( delay >= 0.0f )
            {
                // Apply our delayed effect 
                targetEffectBehavior.ApplyDelayedEffect( participant, pNewEffect, delay, true );
            }
        }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Calculates delay for target based on distance from source and travel speed of visual effect
    /// </summary>
    protected float GetDelay(Transform a_sourceTransform, Transform a_targetTransform)
    {
        // The -1 sentinel is returned for missing transforms, non-positive speed, an empty list,
        // or a distance no range covers.
        float delay = -1.0f;

        if (a_sourceTransform == null  ||
            a_targetTransform == null  ||
            m_fSpeed <= 0.0f )
        {
            return delay;
        }

        // Get the distance from source
        float distanceFromSource = (float)Math.Round( Vector3.Distance( a_sourceTransform.position, a_targetTransform.position ), 0 );

        // Are we using delay list, or just going to run some calcs?
        if (m_bUseDelayList)
        {
            // With the list enabled but empty, no target is damaged; the speed formula is not used
            // as a fallback.
            if ( m_delayList == null || m_delayList.Count <= 0 )
            {
                // Bail if there is no delay list
                return delay;
            }
            else
            {
                // Find the range our target falls into and snag that value
                foreach (StaggeredDelay staggeredDelay in m_delayList)
                {
                    // Ranges are inclusive at both ends and the first match wins, so overlapping
                    // entries resolve in list order.
                    if (distanceFromSource >= staggeredDelay.m_fMinDistance &&
                        distanceFromSource <= staggeredDelay.m_fMaxDistance)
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

    #endregion // Protected Methods
}

/// <summary>
/// Container class for distance/delay values in list for Staggered Damage Action
/// </summary>
public class StaggeredDelay
{
    /// <summary>
    /// The min and max bounds are compared against the rounded distance, so whole-number bounds
    /// match as expected.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public float m_fMinDistance;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public float m_fMaxDistance;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public float m_fDelay;
}
