/*
 * Creates a timer with the saved duration, stores it in the context under the hashed timeline id,
 * and hands it to the ability instance from AbilityInstanceActionData when one is present. Without
 * an id RunCommand does nothing but return true. StopActionTimer ends the instance's timer.
 */
using UnityEngine;


public class StartActionTimer : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fTime;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
    /// <summary>
    /// Zero means no id, which disables the whole action.
    /// </summary>
    protected int m_hashedTimelineID = 0;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public StartActionTimer() {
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
            // Cleared after hashing, so a second InitializeAction keeps the current hash.
            m_timelineID = null;        // unused once hashed
        }
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null ) {
            return true;
        }

        if ( m_hashedTimelineID != 0 )
        {
            // Save this time off with our timeline ID so we can access it later
            ActionTimerContextData timerData = new ActionTimerContextData();
            // Started before the duration is set and before storage.
            timerData.StartTimer();
            timerData.Duration = m_fTime;
            // Stored under the id so later actions using the same id can reach this timer.
            a_pContext.AddExtendedData( m_hashedTimelineID, timerData );

            // Start tracking it to the parent ability instance if possible
            AbilityInstanceActionData abilityData = a_pContext.GetDataByType< AbilityInstanceActionData >();
            if ( abilityData != null )
            {
                // Without ability instance data the timer is still stored in the context but not
                // tracked by any instance.
                abilityData.Instance.StartAbilityActionTimer( timerData );
            }
        }

        return true;
    }
}
