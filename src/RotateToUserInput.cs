/*
 * Turns a unit's move behavior to face a touch position stored in the context by a user-input
 * listener. InitializeAction hashes the saved timeline id once, and RunCommand fetches the
 * listener data by that hash and calls LookAt with its touch position. With no id the hash stays 0
 * and RunCommand does nothing but return true.
 */
using UnityEngine;


public class RotateToUserInput : KeyFrameAction {

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
    /// <summary>
    /// Zero means no id was given; RunCommand checks for it before any lookup.
    /// </summary>
    protected int  m_hashedTimelineID = 0;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public RotateToUserInput() {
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
            // Once cleared, a later InitializeAction sees an empty string and keeps the existing
            // hash.
            m_timelineID = null;        // unused once hashed
        }
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null )
        {
            return true;
        }

        if ( m_hashedTimelineID != 0 )
        {
            UserInputListenerContextData contextData = a_pContext.GetExtendedDataByType< UserInputListenerContextData >( m_hashedTimelineID );
            // Unity's implicit bool on DataCacheBehavior and MoveBehavior also treats destroyed
            // objects as missing, so a torn-down unit is skipped.
            if ( contextData != null && contextData.DataCacheBehavior && contextData.DataCacheBehavior.MoveBehavior )
            {
                Vector3 position = contextData.TouchPosition;
                contextData.DataCacheBehavior.MoveBehavior.LookAt( position, false );
            }
        }
        return true;
    }
}
