/*
 * Sets the weight of a named animation layer on the source object's AnimationBehavior and puts the
 * earlier weight back on Stop. RunCommand records the current weight, applies m_weight and, when a
 * timeline id was given, stores the owner object in the context under the hashed id. Stop resolves
 * the behavior through GetAnimationBehavior: from the source object when there is no id, otherwise
 * from the stored owner, so the restore reaches the object RunCommand registered. InitializeAction
 * must run first for the hash to exist.
 */
using UnityEngine;


public class SetAnimationLayerWeightAction : KeyFrameAction {
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_layerName;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_weight;

    /// <summary>
    /// Weight read at the last RunCommand; Stop writes it back, so a second run before Stop
    /// replaces it.
    /// </summary>
    public float m_fOriginalWeight = 0f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
    /// <summary>
    /// Zero means no id: no owner is registered and Stop falls back to the source object.
    /// </summary>
    protected int m_hashedTimelineID = 0;


    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationLayerWeightAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override void InitializeAction( GameObject a_owner, KeyFrame a_parent )
    {
        base.InitializeAction( a_owner, a_parent );

        if ( !string.IsNullOrEmpty( m_timelineID ) )
        {
            m_hashedTimelineID = ExtendedContextData.GenerateID( m_timelineID );
            // Cleared after hashing, so a repeated InitializeAction keeps the hash it already has.
            m_timelineID = null;        // unused once hashed
        }
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        GameObject owner = a_pContext.SourceGameObject;
        if ( owner == null )
        {
            return true;
        }

        AnimationBehavior ab = owner.GetComponentInChildren<AnimationBehavior>();
        if ( !ab )
        {
            return true;
        }

        m_fOriginalWeight = ab.GetLayerWeightByName( m_layerName );
        // Any weight at or below zero is kept as 0: a read of -0.5 restores to 0, while 0.7
        // restores to 0.7.
        if ( m_fOriginalWeight <= 0f ) {
            m_fOriginalWeight = 0f;
        }

        ab.SetLayerWeightByName( m_layerName, m_weight );

        // If we have an ID, register with the timeline.  This is mostly used if
        // we need to turn off the layer later for a move, etc.
        if ( m_hashedTimelineID != 0 )
        {
            // Any action that reads GameObjectContextData under the same id, such as
            // SetAnimationValueBase subclasses, reaches this owner's AnimationBehavior.
            GameObjectContextData contextData = new GameObjectContextData();
            contextData.GameObject = owner;
            a_pContext.AddExtendedData( m_hashedTimelineID, contextData );
        }

        return true;
    }


    /////////////////////////////////////////////////////////////////////////
    public override void Stop( GameActionContext a_context ) 
    {
        AnimationBehavior ab = GetAnimationBehavior( a_context );
        if ( ab != null )
        {
            ab.SetLayerWeightByName( m_layerName, m_fOriginalWeight );
        }
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected AnimationBehavior GetAnimationBehavior( GameActionContext a_context )
    {
        AnimationBehavior animBehavior = null;
        if ( a_context != null )
        {
            // With an id, only the registered object is used; if none was stored the result is
            // null and Stop restores nothing.
            if ( m_hashedTimelineID == 0 )
            {
                if ( a_context.SourceGameObject != null )
                {
                    animBehavior = a_context.SourceGameObject.GetComponentInChildren<AnimationBehavior>();
                }
            }
            else
            {
                GameObjectContextData ownerData = a_context.GetExtendedDataByType< GameObjectContextData >( m_hashedTimelineID );
                if ( ownerData != null && ownerData.GameObject != null )
                {
                    animBehavior = ownerData.GameObject.GetComponentInChildren<AnimationBehavior>();
                }
            }
        }

        return animBehavior;
    }
}
