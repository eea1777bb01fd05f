/*
 * Shared base for actions that write one animator variable: RunCommand locates an
 * AnimationBehavior and hands it to UpdateAnimationValue, and Stop locates it again and calls
 * RestoreAnimationValue. Both hooks are empty here, so subclasses supply the actual write and
 * undo. The behavior is looked up on each call, not cached: from the context's source object when
 * no timeline id is set, or from the GameObject stored in the context under the hashed id.
 * InitializeAction must run before RunCommand for the id path to be taken.
 */
using System;
using UnityEngine;

[Serializable]
public class SetAnimationValueBase : KeyFrameAction {

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_variableName;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
    /// <summary>
    /// Zero selects the source-object lookup; nonzero selects the stored-owner lookup.
    /// </summary>
    protected int m_hashedTimelineID = 0;


    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationValueBase() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected virtual void UpdateAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected virtual void RestoreAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected AnimationBehavior GetAnimationBehavior( GameActionContext a_context )
    {
        // Returns null when the context is null or the chosen object is absent; RunCommand and
        // Stop then skip their hook.
        AnimationBehavior animBehavior = null;
        if ( a_context != null )
        {
            if ( m_hashedTimelineID == 0 )
            {
                // Unity's implicit bool also treats a destroyed source object as absent.
                if ( a_context.SourceGameObject )
                {
                    animBehavior = a_context.SourceGameObject.GetComponentInChildren<AnimationBehavior>();
                }
            }
            else
            {
                // The owner must have been registered under the same id, e.g. by
                // SetAnimationLayerWeightAction; if not, nothing is updated or restored.
                GameObjectContextData ownerData = a_context.GetExtendedDataByType<GameObjectContextData>( m_hashedTimelineID );
                if ( ownerData != null && ownerData.GameObject != null )
                {
                    animBehavior = ownerData.GameObject.GetComponentInChildren<AnimationBehavior>();
                }
            }
        }

        return animBehavior;
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        base.InitializeAction( a_owner, a_parent );
        if ( !String.IsNullOrEmpty( m_timelineID ) )
        {
            m_hashedTimelineID = ExtendedContextData.GenerateID( m_timelineID );
            // Cleared after hashing; a repeated InitializeAction then leaves the hash intact.
            m_timelineID = null;        // unused once hashed
        }
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_context )
    {
        AnimationBehavior behavior = GetAnimationBehavior( a_context );
        if ( behavior != null ) {
            UpdateAnimationValue(a_context, behavior);
        }
        // Returns true whether or not a behavior was found.
        return true;
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override void Stop( GameActionContext a_context ) 
    {
        AnimationBehavior behavior = GetAnimationBehavior( a_context );
        if ( behavior != null )
        {
            RestoreAnimationValue( a_context, behavior );
        }
    }
}
