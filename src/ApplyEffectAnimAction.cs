using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Actor will apply the attached effect to the target during a particular key frame 
/// </summary>
[Serializable]
public class ApplyEffectAnimAction : AnimationAction
{
    /// <summary>
    /// The template effect is saved with the action and cloned per target, so it is never handed to
    /// the effect system directly.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public MonsterEffect m_pEffect = new MonsterEffect();
    public ApplyEffectAnimAction()
    {

    }

    #region Inherited Methods

    /// <summary>
    /// Initialize values
    /// </summary>
    public override void Initialize(GameObject a_owner)
    {
        // The serialized effect can be null if the saved data left it out, so initialization is
        // skipped rather than throwing.
        if( m_pEffect != null )
        {
            m_pEffect.Initialize();
        }
    }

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
            Logger.LogError( "ApplyEffectAnimAction", "No active instance in data" );
            return;
        }

        // Get our context from the instance
        GameActionContext context = animationData.AbilityInstance.Context;
        if( context == null )
        {
            Logger.LogError( "ApplyEffectAnimAction", "No action context found on ability" );
            return;
        }

        // Get our owner
        GameObject owner = context.SourceGameObject;
        if ( !owner )
            return;

        // This read comes before any null check on m_pEffect, so a null effect throws here even
        // though Initialize tolerated it.
        MonsterEffect.ValidTarget effectTargetType = m_pEffect.ValidTargetType;

        Vector3 effectLoc = Vector3.zero;
        // Without position data the effect location stays at the world origin rather than aborting
        // the action.
        CommandPositionData posData = context.GetDataByType<CommandPositionData>();
        if( posData != null )
        {
            effectLoc = posData.TargetPosition;
        }

        // If we are in self mode, the owner is our target
        if( effectTargetType == MonsterEffect.ValidTarget.VT_CASTER )
        {
            ApplyEffectToTarget( owner, owner, context, effectLoc );
        }
        else if( effectTargetType == MonsterEffect.ValidTarget.VT_MONSTER ) // Special boss mode, we'll just use the single boss target
        {
            // Boss mode ignores the command targets and uses the client's current monster as both
            // target and owner.
            ApplyEffectToTarget( MonsterClient.Instance.CurrentMonster, MonsterClient.Instance.CurrentMonster, context, effectLoc );
        }
        else
        {
            // Get our target data from context if we are actually a character action
            CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
            if( targetData == null )
            {
                Logger.LogError( "ApplyEffectAnimAction", "No target data found in context" );
                return;
            }

            // Get all character targets
            List<GameObject> targets = targetData.GetTargets();
            if( targets == null || targets.Count == 0 )
            {
                return;
            }

            // Apply effect to each of them
            foreach( GameObject target in targets )
            {
                // Each target gets its own clone from ApplyEffectToTarget, so effects on different
                // targets share no state.
                ApplyEffectToTarget( target, owner, context, effectLoc );
            }
        }
    }

    #endregion // Inherited Methods

    /// <summary>
    /// Gets the effect from the owner of the action, and applies it to the target
    /// </summary>
    protected virtual void ApplyEffectToTarget( GameObject a_pTargetObj, GameObject a_pOwner, GameActionContext a_pContext, Vector3 a_effectLoc )
    {
        if( a_pContext == null || m_pEffect == null || a_pTargetObj == null  )
        {
            return;
        }

        // The search includes children, so the effect behavior may sit on a child of the target
        // rather than on the root.
        EffectBehavior targetEffectBehavior = a_pTargetObj.GetComponentInChildren<EffectBehavior>();
        if( targetEffectBehavior == null )
        {
            Logger.LogError( "ApplyEffectAnimAction", "Trying to apply an effect to an object(" + a_pTargetObj.name + ") with no Effect Behavior" );
            return;
        }

        // Clone our effect so we don't stomp on its expected target owner and target values
        MonsterEffect pEffect = m_pEffect.Clone();
        // Owner is set on the clone only; the saved template keeps no owner between plays.
        pEffect.Owner = a_pOwner;
       
        // Get our ability data
        AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>();

        // Create an event participant, add the necessary data
        EventParticipant participant = new EventParticipant();

        // Effect system looks for ability data on our participant, so grab it here
        if( abilityData != null )
        {
            AbilityData abilityIdData = new AbilityData();
            // GetInstance is dereferenced without a check, so ability data whose instance is null
            // throws here.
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

        // Apply effect
        targetEffectBehavior.ApplyEffect( participant, pEffect, true );
    }
}
