/*
 * Charges the source actor straight ahead. It raises the actor's speed by a fixed boost, asks the
 * move behavior for a destination along the actor's forward vector up to a maximum distance, and
 * starts the move with a completion callback. A safety timer, set to 1.2 times the estimated
 * charge time, stops the move if it runs long. The completion callback removes the boost, kills a
 * pending timer and, when a timeline id is configured, marks the movement data stored in the
 * context under that id as done.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;



public class ChargeForwardAction : KeyFrameAction
{
    /// <summary>
    /// Hashed into m_iTimelineId during initialisation and then cleared, so it is read only once.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_sChargeTimelineId = string.Empty;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_fSpeedBoost = 0.0f;

    /// <summary>
    /// Zero means no timeline: no movement data is added to the context or marked done.
    /// </summary>
    protected int m_iTimelineId = 0;

    /// <summary>
    /// Serves both as the distance limit for the destination and, divided by the actor's speed, as
    /// the basis of the safety timer.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_fMaxDistance = 50;

    /// <summary>
    /// Id of the pending safety timer, zero when none is pending. It is held per action instance,
    /// so starting another charge before the first ends overwrites it.
    /// </summary>
    protected int m_timerID;

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        if( !string.IsNullOrEmpty( m_sChargeTimelineId ) )
        {
            // Once the string is cleared, a later InitializeAction call leaves m_iTimelineId as it
            // is.
            m_iTimelineId = ExtendedContextData.GenerateID( m_sChargeTimelineId );
            m_sChargeTimelineId = null;
        }
    }

    //--------------------------------------------------------------
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
        {
            return true;
        }

        GameObject source = a_context.SourceGameObject;
        if (!source )
        {
            return true;
        }

        // The source is passed as both the charging object and the source, so the actor that ran
        // the action is the one that moves.
        ApplyCharge(source, source, a_context);

        return true;
    }

    //--------------------------------------------------------------
    protected void OnChargeComplete(TimerWheel.Timer a_timer)
    {
        // Timer callback, reached when the move outlasts the safety time. The id is cleared first,
        // so the move-done overload does not try to kill the timer that is already firing.
        m_timerID = 0;
        // The data object is the charging GameObject that ApplyCharge passed to AddTimer.
        GameObject chargingObject = a_timer.m_dataObject as GameObject;

        DataCacheBehavior dataCacheBehavior = chargingObject.GetComponent<DataCacheBehavior>();
        dataCacheBehavior.MoveBehavior.Stop();
    }

    //--------------------------------------------------------------
    protected void OnChargeComplete( GameObject a_chargingObject, object a_dataObject = null, bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH )
    {
        // Move-done callback registered with MoveTo_V3. A pending safety timer is killed so it
        // cannot fire after the charge ends.
        if( m_timerID != 0 )
        {
            TimerWheel.sm_Instance.KillTimer(m_timerID);
        }

        if( a_chargingObject )
        {
            DataCacheBehavior dataCacheBehavior = a_chargingObject.GetComponent<DataCacheBehavior>();
            if ( dataCacheBehavior && dataCacheBehavior.ActorData )
            {
                // Undoes the += in ApplyCharge. The timer path reaches here too, through
                // MoveBehavior.Stop.
                dataCacheBehavior.ActorData.ModifySpeedValue -= m_fSpeedBoost;
            }


            // The data object is the context handed to MoveTo_V3. The movement data is looked up
            // under the same timeline id that ApplyCharge stored it under.
            if ( a_dataObject != null )
            {
                GameActionContext context = a_dataObject as GameActionContext;
                if( context != null )
                {
                    if ( m_iTimelineId != 0 )
                    {
                        ExtendedMovementContextData extendedContext = context.GetExtendedDataByType<ExtendedMovementContextData>( m_iTimelineId );
                        if ( extendedContext != null )
                        {
                            extendedContext.IsDoneMoving = true;
                        }
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------
    protected void ApplyCharge(GameObject a_chargingObject, GameObject a_sourceObject, GameActionContext a_context)
    {
        // The boost is added before the destination is computed and before the move starts. The
        // matching subtraction happens in the move-done overload.
        if( a_chargingObject )
        {
            DataCacheBehavior dataCacheBehavior = a_chargingObject.GetComponent<DataCacheBehavior>();
            if (dataCacheBehavior)
            {
                if ( dataCacheBehavior.MoveBehavior)
                {
                    Transform chargingTransform = a_chargingObject.transform;

                    dataCacheBehavior.ActorData.ModifySpeedValue += m_fSpeedBoost;
                    // The destination lies along the normalised forward vector, at most
                    // m_fMaxDistance away; the move behavior decides the actual end point.
                    Vector3 moveDestination = dataCacheBehavior.MoveBehavior.GetChargeDestination(chargingTransform.position, chargingTransform.forward.normalized, m_fMaxDistance);


                    //Move
                    MoveToBehavior.MoveDoneDelegate solDelegate = OnChargeComplete;
                    // Timeline data and the safety timer are set up only when MoveTo_V3 reports
                    // that the move started. The timer waits 1.2 times GetChargeTime: for example,
                    // distance 50 at 10 units per second gives 5 seconds, so the timer waits 6.
                    if ( dataCacheBehavior.MoveBehavior.MoveTo_V3(moveDestination, solDelegate, a_context ) )
                    {
                        //Damage MoveTimeline
                        if( m_iTimelineId != 0 && a_context != null)
                        {
                            // Records the start and end positions of the charge under the timeline
                            // id, with IsDoneMoving false until the move-done overload sets it.
                            ExtendedMovementContextData extendedContextData = new ExtendedMovementContextData();
                            extendedContextData.StartPosition = a_chargingObject.transform.position;
                            extendedContextData.EndPosition = moveDestination;
                            extendedContextData.IsDoneMoving = false;


                            a_context.AddExtendedData( m_iTimelineId, extendedContextData );
                        }

                        //Set up timer to wait until the move finishes.
                        m_timerID = TimerWheel.sm_Instance.AddTimer(GetChargeTime(a_chargingObject) * 1.2f, false, false, OnChargeComplete, a_chargingObject, false );
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------
    protected float GetChargeTime(GameObject a_chargingObject)
    {
        // Estimated time to cover the full m_fMaxDistance at the actor's movement speed, for
        // example 50 / 25 = 2 seconds. It is 0 when the object or its ActorData is missing.
        float returnTime = 0.0f;
        if (a_chargingObject)
        {
            ActorData actorData = a_chargingObject.GetComponent<ActorData>();
            if (actorData)
            {
                returnTime = m_fMaxDistance / actorData.MovementDistancePerSecond;
            }
        }
        return returnTime;
    }

    //--------------------------------------------------------------
    public override void Stop(GameActionContext a_pContext)
    {
        // The base Stop runs first. Movement is halted only when there is both a context and a
        // source.
        base.Stop(a_pContext);

        if ( a_pContext != null )
        {
            GameObject source = a_pContext.SourceGameObject;


                if ( source )
                {
                    DataCacheBehavior dataCacheBehavior = source.GetComponent<DataCacheBehavior>();
                    // Stopping the action halts movement directly. MoveBehavior.Stop fires the
                    // move-done overload, which kills the timer and removes the speed boost.
                    dataCacheBehavior.MoveBehavior.Stop();
                }
        }
    }
}
