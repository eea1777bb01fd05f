/*
 * Spawns a pooled copy of a prefab at the event target's current position when a timer fires
 * m_fDelayTime seconds after RunResult. RunResult caches the target's DataCacheBehavior and arms
 * the timer. OnTimerEnd reads the cache's transform for the spawn point and prepares the object
 * the way a single spawn is prepared. It then optionally routes chosen events from the new object
 * to the target and tells the target about the creation. UndoResult kills the timer and drops the
 * cache, so a callback that still runs only logs an error.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreateObjectsOverTimeResult : MonsterResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_objectPrefab = null;

    /// <summary>
    /// Seconds before OnTimerEnd runs, passed straight to AddTimer.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fDelayTime = 1.0f;

    /// <summary>
    /// Events on each new object that are forwarded to the target; an empty or null list adds no
    /// forwarding.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<Events> m_forwardedEvents = new List<Events>();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bNotifyOwnerOnObjectCreation = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnableAnimator = false;

    /// <summary>
    /// Id of the timer armed in RunResult; it is not cleared when the timer fires, so UndoResult
    /// can still pass it to KillTimer.
    /// </summary>
    protected int m_iTimerId = 0;

    protected DataCacheBehavior m_targetCache = null;

    public CreateObjectsOverTimeResult() : base()
    {
    }

    public override MonsterResult Clone()
    {
        CreateObjectsOverTimeResult result = new CreateObjectsOverTimeResult();

        result.m_objectPrefab = m_objectPrefab;
        result.m_fDelayTime = m_fDelayTime;
        // The list reference is assigned, so the clone and this result share one forwarded-events
        // list.
        result.m_forwardedEvents = m_forwardedEvents;
        result.m_bNotifyOwnerOnObjectCreation = m_bNotifyOwnerOnObjectCreation;
        result.m_bEnableAnimator = m_bEnableAnimator;

        if (m_ResultRequirements != null)
        {
            result.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }

        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (a_participant == null || m_objectPrefab == null)
            return false;

        if (TestConditions(a_participant) == false)
            return false;

        EffectEventData data = a_participant.GetDataByType<EffectEventData>();

        if (data == null)
            return false;

        GameObject targetObject = data.GetTarget();

        if (!targetObject)
            return false;

        // Only a DataCacheBehavior on the target's root object is accepted.
        m_targetCache = targetObject.GetComponent<DataCacheBehavior>();

        // the target needs to have a data cache so that this class knows its position
        if (!m_targetCache)
            return false;

        // The timer is armed only after every check passes, so a failed run leaves no timer
        // behind.
        m_iTimerId = TimerWheel.sm_Instance.AddTimer(m_fDelayTime, true, false, OnTimerEnd);

        return true;
    }

    // ---------------------------------------------------------
    // OnTimerEnd
    // ---------------------------------------------------------
    protected void OnTimerEnd(TimerWheel.Timer a_timer)
    {
        // The target is checked before the object is requested from the pool, so a missing cache
        // takes no object from the pool.
        if (!m_targetCache)
        {
            Platform.Logging.Logger.LogError("CreateObjectsOverTimeResult", "OnTimerEnd -- No target cache set");
            return;
        }

        PoolManager poolManager = MonsterClient.Instance.PoolManager;

        // Create the new gameobject.
        GameObject newObject = poolManager.RequestObject(m_objectPrefab) as GameObject;

        if (!newObject)
            return;

        Transform newTransform = newObject.transform;
        // The position is read when the timer fires, not when the result ran, so a target that
        // moved in the meantime gets the object at its new place.
        newTransform.position = m_targetCache.Transform.position;

        CoreObject coreObject = newObject.GetComponentInChildren<CoreObject>();
        if (coreObject)
        {
            coreObject.OnAddToWorld();
        }

        if (m_bEnableAnimator)
        {
            AnimationBehavior newAnimator = newObject.GetComponentInChildren<AnimationBehavior>();

            if (newAnimator)
            {
                newAnimator.EnableAnimator();
            }
        }

        DataCacheBehavior newCache = newObject.GetComponent<DataCacheBehavior>();
        if (newCache)
        {
            if (newCache.MoveBehavior)
            {
                newCache.MoveBehavior.Reset();
            }

            if (newCache.AILogicBehavior)
            {
                newCache.AILogicBehavior.Reset();
            }
        }

        PoolManager.RestartParticleSystems(newObject);

        if (m_forwardedEvents != null && m_forwardedEvents.Count > 0)
        {
            EventManager cachedEventMgr = newObject.GetComponent<EventManager>();

            if (cachedEventMgr)
            {
                foreach (Events forwardedEvent in m_forwardedEvents)
                {
                    // Each listed event on the new object's root EventManager is forwarded to the
                    // target's game object; without that EventManager nothing is forwarded.
                    cachedEventMgr.AddForwardedListener(forwardedEvent, m_targetCache.gameObject);
                }
            }
        }

        if (m_bNotifyOwnerOnObjectCreation)
        {
            ObjectData newObjectData = new ObjectData();
            newObjectData.SetGameObject(newObject);

            // The ObjectData carries the new object, so the target's handlers for
            // EVENT_ON_CREATE_OBJECT can reach it.
            EventManager.NotifyEvent(m_targetCache.gameObject, Events.EVENT_ON_CREATE_OBJECT, newObjectData);
        }
    }

    public override bool UndoResult()
    {
        if (m_iTimerId > 0)
        {
            TimerWheel.sm_Instance.KillTimer(m_iTimerId);            
        }

        m_targetCache = null;

        return true;
    }
}
