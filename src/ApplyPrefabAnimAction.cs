using System;
using UnityEngine;

/// <summary>
/// Applies a prefab during a key frame. Very usefull for dropping VFX assets down onto 
/// Monsters or Heroes
/// </summary>
[Serializable]
public class ApplyPrefabAnimAction : AnimationAction
{
    /// <summary>
    /// Without a prefab, Play returns before touching the pool, so an empty slot is a no-op.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public GameObject m_effectPrefab;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public float m_effectLifetime;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bAttachToParent;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bInheritParentRotation;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bInheritParentScale;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public string m_sTransformId = string.Empty;
    public ApplyPrefabAnimAction()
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

        // Verify that there is an effect prefab on this action
        if( m_effectPrefab == null )
        {
            return;
        }
        
        // Get our Monster animation data from the event participant
        MonsterAnimationEventData animationData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if( animationData == null )
        {
            return;
        }
       
        // Get our owner
        GameObject owner = animationData.Owner;
        if ( !owner )
            return;

        // Request the prefab from the pool
        GameObject tempEffectPrefab = BaseClient.Instance.PoolManager.RequestObject( m_effectPrefab, null );
        if( tempEffectPrefab == null )
        {
            return;
        }

        // Grab our cached data
        DataCacheBehavior cachedData = owner.GetComponentInChildren<DataCacheBehavior>();
        if( cachedData == null )
        {
            BaseClient.Instance.PoolManager.ReturnObject( tempEffectPrefab );
            return;
        }

        // Position and forward are always copied from the attach point, whatever the inherit flags
        // say.
        Transform attachTransform = cachedData.GetTransform( m_sTransformId );
       
        // Attach to owner by default
        if( !attachTransform )
        {
            attachTransform = owner.transform;
        }
        
        Transform effectTransform = tempEffectPrefab.transform;

        // Set position and forward by default
        effectTransform.position = attachTransform.position;        
        effectTransform.forward = attachTransform.forward;

       
        // When attached, the rotation and scale flags are ignored because the child follows its
        // parent's transform.
        if( m_bAttachToParent )
        {
            // Set it as a child of our transform
            PoolManager.SetObjectParent( effectTransform, attachTransform );
        }
        else
        {
            // Detach from parents!
            PoolManager.SetObjectParent( effectTransform, null );

            // Set rotation and scale
            if( m_bInheritParentRotation )
            {
                effectTransform.rotation = attachTransform.rotation;
            }

            if( m_bInheritParentScale )
            {
                // Only the attach point's local scale is copied, so a scaled ancestor above it is
                // not reflected.
                effectTransform.localScale = attachTransform.localScale;
            }
        }       

        // Restart particles
        PoolManager.RestartParticleSystems( tempEffectPrefab );

        // Make sure our effect lives for at least a moment
        float duration = Math.Max( 0.01f, m_effectLifetime );

        // Kick off our prefab's destructor
        new PoolManager.TimedReturnObject( tempEffectPrefab, duration );
    }

    #endregion // Inherited Methods
}
