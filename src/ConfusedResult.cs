/*
 * Makes a target wander until the effect ends. It marks the target confused and halts its movement
 * and abilities. It then walks the target between random neighbouring nav nodes until the effect
 * is undone or the target dies. Control loops through MoveToPoint, whose completion callback
 * MoveDone picks the next point and arms a 0.1 second timer, whose expiry OnTimerExpire moves
 * again. The cached DataCacheBehavior, m_bRemoved and the pending timer id are shared state;
 * UndoResult sets the flag, clears the cache and kills the timer so the loop stops at whichever
 * step it is in.
 */
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ConfusedResult : MonsterResult
{
    protected DataCacheBehavior m_targetCache = null;
    protected Transform         m_targetTransform = null;
    /// <summary>
    /// Next wander destination, chosen in MoveDone and consumed when the timer fires.
    /// </summary>
    protected Vector3           m_vNextMoveLoc = Vector3.zero;
    /// <summary>
    /// Id of the pending 0.1 second wander timer, or 0 when none is armed; UndoResult kills it only
    /// when positive.
    /// </summary>
    protected int               m_iTimerId = 0;
    /// <summary>
    /// Set by UndoResult so that a MoveDone callback arriving after removal does not schedule
    /// another step.
    /// </summary>
    protected bool              m_bRemoved = false;

    public ConfusedResult() : base()
    {
    }

    public override MonsterResult Clone()
    {
        ConfusedResult result = new ConfusedResult();

        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (a_participant == null)
            return false;

        if (TestConditions(a_participant) == false)
            return false;

        EffectEventData data = a_participant.GetDataByType<EffectEventData>();

        if (data == null)
            return false;

        GameObject targetObject = data.GetTarget();
        GameObject owner        = data.GetOwner();

        if (!targetObject)
            return false;

        m_targetTransform = targetObject.transform;

        m_targetCache = targetObject.GetComponentInChildren<DataCacheBehavior>();

        if (!m_targetCache || !m_targetCache.ActorData)
            return false;

        // A dead target counts as handled: true is returned without confusing it or raising any
        // event.
        if (m_targetCache.ActorData.IsDead)
            return true;

        // Mark the target as Confused.
        m_targetCache.ActorData.AddConfuse();

        // Stop the target from whatever it is doing.
        if (m_targetCache.AgentBehavior)
        {
            m_targetCache.AgentBehavior.StopMoving();
        }

        // Both the active ability and the running ability are ended so the target does not keep
        // acting while it wanders.
        if (m_targetCache.AbilityBehavior)
        {
            m_targetCache.AbilityBehavior.ClearActiveAbility(true);
            m_targetCache.AbilityBehavior.ForceEnd();
        }

        // Move them to an accessable location.
        MoveToPoint(FindPointInNavZone());

        // The target's own event manager is told of the confusion, with the effect owner as
        // originator; without an EventMgr the confusion still applies but no event fires.
        if (m_targetCache.EventMgr)
        {
            EffectResultData confusedEventData = new EffectResultData();
            confusedEventData.SetEvent(Events.EVENT_ON_CONFUSE);
            confusedEventData.SetTarget(targetObject);
            confusedEventData.SetOriginator(owner);

            EventParticipant confusedParticipant = new EventParticipant();
            confusedParticipant.AddData(confusedEventData);

            m_targetCache.EventMgr.NotifyEvent(Events.EVENT_ON_CONFUSE, confusedParticipant);
        }

        return true;
    }

    // ---------------------------------------------------------
    // MoveToPoint
    // ---------------------------------------------------------
    protected void MoveToPoint(Vector3 a_vPoint)
    {
        if (m_targetCache && m_targetCache.MoveBehavior)
        {
            m_targetCache.MoveBehavior.MoveTo_V3(a_vPoint, MoveDone, null);
        }
    }

    // ---------------------------------------------------------
    // MoveDone
    // ---------------------------------------------------------
    protected void MoveDone(GameObject a_movingObject, object a_dataObject = null, bool newLocation=false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH)
    {
        // The loop stops here when UndoResult has run, the cache is gone or the target has died;
        // otherwise the next point is chosen now and walked to 0.1 seconds later.
        if (!m_bRemoved && m_targetCache && m_targetCache.ActorData && !m_targetCache.ActorData.IsDead)
        {
            m_vNextMoveLoc = FindPointInNavZone();
            if (TimerWheel.sm_Instance != null)
                m_iTimerId = TimerWheel.sm_Instance.AddTimer(0.1f, false, false, OnTimerExpire);
        }
    }

    // ---------------------------------------------------------
    // OnTimerExpire
    // ---------------------------------------------------------
    protected void OnTimerExpire(TimerWheel.Timer a_timer)
    {
        // Cleared first because this timer has already fired and must not be passed to KillTimer
        // by UndoResult.
        m_iTimerId = 0;
        MoveToPoint(m_vNextMoveLoc);
    }

    // ---------------------------------------------------------
    // FindPointInNavZone
    //  Try to find a point in our same nav tile
    // ---------------------------------------------------------
    protected Vector3 FindPointInNavZone()
    {
        // Vector3.zero is returned when the cache, its MoveBehavior or the transform is missing,
        // or when no neighbour shares the zone.
        Vector3 vPosition = Vector3.zero;

        if (m_targetCache && m_targetCache.MoveBehavior && m_targetTransform)
        {
            QuadNavTree tree = m_targetCache.MoveBehavior.Quad;

            QuadNode node = tree.GetLeafNode(m_targetTransform.position);

            // Grab all the neighbors within the same nav zone.
            System.Collections.Generic.List<QuadNode> vNeighbors = new System.Collections.Generic.List<QuadNode>();

            foreach (QuadNode node2 in node.GetNeighbors(node.Tree.NeighborListWorkspace))
            {
                if (node2.Zone != null && node2.Zone.Id == node.Zone.Id)
                {
                    vNeighbors.Add(node2);
                }
            }

            // Integer Random.Range excludes the upper bound: with 4 matching neighbours it returns
            // 0 to 3, always a valid index.
            if (vNeighbors.Count > 0)
            {
                // Pick a random node in our neighboring list.
                vPosition = vNeighbors[Random.Range(0, vNeighbors.Count)].Position;
            }
        }

        return vPosition;
    }

    // ---------------------------------------------------------
    // UndoResult
    // ---------------------------------------------------------
    public override bool UndoResult()
    {
        // Set before anything else so that a move finishing during or after undo does not arm a
        // new timer.
        m_bRemoved = true;

        if (m_targetCache)
        {
            if (m_targetCache.ActorData)
                m_targetCache.ActorData.RemoveConfuse();

            if (m_targetCache.AgentBehavior && m_targetCache.AgentBehavior.IsMoving())
            {
                m_targetCache.AgentBehavior.StopMoving();
            }

            m_targetCache = null;
        }

        if (m_iTimerId > 0 && TimerWheel.sm_Instance != null)
        {
            TimerWheel.sm_Instance.KillTimer(m_iTimerId);
            m_iTimerId = 0;
        }

        return true;
    }
}
