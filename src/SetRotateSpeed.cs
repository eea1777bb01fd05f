/*
 * Changes the SlerpSpeed of the source object's MoveToBehavior and puts the previous speed back on
 * Stop. In the normal mode RunCommand records the current speed, applies m_fRotateSpeed and, when
 * a timeline id is set, stores the recorded speed in the context as SlerpSpeedContextData. With
 * m_bSetSpeedFromTimelineData it instead applies the speed found under its id, so one instance can
 * pick up a speed saved by another sharing that id. Stop prefers the context's saved speed and
 * falls back to the field when that is absent or zero.
 */
using UnityEngine;


public class SetRotateSpeed : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fRotateSpeed = 10f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bSetSpeedFromTimelineData = false;

    /// <summary>
    /// Written only in the normal mode; in timeline mode it keeps its earlier value, initially 0.
    /// </summary>
    protected float m_fOriginalSpeed = 0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_timelineID = string.Empty;
    protected int m_hashedTimelineID = 0;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetRotateSpeed() {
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
            m_timelineID = null;        // unused once hashed
        }
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_abilityContext )
    {
        if ( a_abilityContext == null )
        {
            // A null context reports false, while a missing owner or MoveToBehavior still returns
            // true.
            return false;
        }
    
        // Run Command
        GameObject owner = a_abilityContext.SourceGameObject;
        if ( owner )
        {
            MoveToBehavior mb = owner.GetComponentInChildren< MoveToBehavior >();
            if ( mb )
            {
                if ( m_bSetSpeedFromTimelineData )
                {
                    if ( m_hashedTimelineID != 0 )
                    {
                        // Nothing is recorded as the original speed in this mode, so Stop relies
                        // on context data or the field's older value.
                        SlerpSpeedContextData contextData = a_abilityContext.GetExtendedDataByType< SlerpSpeedContextData >( m_hashedTimelineID );
                        if ( contextData != null )
                        {
                            mb.SlerpSpeed = contextData.SlerpSpeed;
                        }
                    }
                }
                else
                {
                    // Set New MoveTo Behavior Speed
                    m_fOriginalSpeed = mb.SlerpSpeed;
                    mb.SlerpSpeed = m_fRotateSpeed;

                    if ( !m_bSetSpeedFromTimelineData && m_hashedTimelineID != 0 )
                    {
                        // Stores the pre-change speed, not the new one, so Stop and any
                        // timeline-mode reader under this id get the value to return to.
                        SlerpSpeedContextData contextData = new SlerpSpeedContextData();
                        if ( contextData != null )
                        {
                            contextData.SlerpSpeed = m_fOriginalSpeed;
                            a_abilityContext.AddExtendedData( m_hashedTimelineID, contextData );
                        }
                    }
                }
            }
        }

        return true;
    }


    /////////////////////////////////////////////////////////////////////////
    public override void Stop( GameActionContext a_context ) 
    {
        base.Stop( a_context );
        GameObject owner = a_context.SourceGameObject;

        // Zero stands for not found: context holding 5 restores 5; context missing or holding 0
        // uses m_fOriginalSpeed, so a real saved speed of 0 cannot be told apart.
        float fOriginalSpeed = 0f;

        //
        // Use original speed from context item if available.  This is important if we have
        // multiple instances of the same ability running at once but one is trying to start
        // an event before the earlier one ends
        //
        if ( m_hashedTimelineID != 0 )
        {
            SlerpSpeedContextData contextData = a_context.GetExtendedDataByType< SlerpSpeedContextData >( m_hashedTimelineID );
            if ( contextData != null )
            {
                fOriginalSpeed = contextData.SlerpSpeed;
            }
        }
        if ( fOriginalSpeed == 0f )
        {
            fOriginalSpeed = m_fOriginalSpeed;
        }

        if ( owner )
        {
            MoveToBehavior mb = owner.GetComponentInChildren< MoveToBehavior >();
            if ( mb  )
            {
                // If both sources are 0, the speed is set to 0.
                mb.SlerpSpeed = fOriginalSpeed;
            }
        }
    }
}
