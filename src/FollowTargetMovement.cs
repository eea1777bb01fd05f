/*
 * Keeps the agent within a distance band of a target that it can see. While moving, it stops once
 * within the minimum distance with line of sight, or re-issues the move if the target has drifted
 * over 10 units from the last destination. When not moving, it heads for the target once beyond
 * the maximum distance or out of sight. Squared distances are computed in Initialize, so changes
 * to the public distance fields take effect only after the next Initialize.
 */
using UnityEngine;

public class FollowTargetMovement : AIMovementLogic
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_desiredMinimumDistance = 40.0f;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_desiredMaximumDistance = 70.0f;
    
    protected Vector3 LastMoveTo { get; set; }
    protected float DesiredMinimumDistanceSquared { get; set; }
    protected float DesiredMaximumDistanceSquared { get; set; }

    public override AIMovementLogic Clone()
    {
        FollowTargetMovement clone = new FollowTargetMovement();
        // Initialize runs before the fields are copied, so it squares the defaults; the squared
        // values are then overwritten with the source's.
        clone.Initialize(MyDataCacheBehavior);
        clone.m_desiredMaximumDistance = m_desiredMaximumDistance;
        clone.m_desiredMinimumDistance = m_desiredMinimumDistance;
        clone.LastMoveTo = LastMoveTo;
        clone.DesiredMinimumDistanceSquared = DesiredMinimumDistanceSquared;
        clone.DesiredMaximumDistanceSquared = DesiredMaximumDistanceSquared;
        return clone;
    }
    
    public override bool Initialize(DataCacheBehavior a_myDCB)
    {
        if (!base.Initialize(a_myDCB))
        {
            return false;
        }

        DesiredMinimumDistanceSquared = m_desiredMinimumDistance * m_desiredMinimumDistance;
        DesiredMaximumDistanceSquared = m_desiredMaximumDistance * m_desiredMaximumDistance;
        // Keeps min no larger than max even if set the wrong way round. Min 70 and max 40 give
        // 4900 and 1600, which are swapped to 1600 and 4900. The unsquared fields stay as set.
        if (DesiredMinimumDistanceSquared > DesiredMaximumDistanceSquared)
        {
            float temp = DesiredMaximumDistanceSquared;
            DesiredMaximumDistanceSquared = DesiredMinimumDistanceSquared;
            DesiredMinimumDistanceSquared = temp;
        }
        return true;
    }

    public override void Update(Transform a_targetTransform)
    {
        if (a_targetTransform != null)
        {
            MoveWithinDesiredRanged(a_targetTransform);
        }
    }

    protected bool MoveWithinDesiredRanged(Transform a_targetTransform)
    {
        float distSqr = (a_targetTransform.position - MyDataCacheBehavior.Transform.position).sqrMagnitude;
        bool hasMyLineOfSight = MonsterClientUtility.HasLineOfSight(MyDataCacheBehavior.gameObject, a_targetTransform.gameObject, 
            3.0f, 
            Constants.ACTOR_MASK | Constants.COLLIDER_MASK | Constants.OBSTACLE_MASK, 
            new string[] { Constants.TAG_BUILDING }, 
            new int[] { Constants.OBSTACLE_LAYER });
        // Line of sight matters both ways: the agent only stops close up when it can see the
        // target, and starts moving when it cannot.
        if (MyDataCacheBehavior.AgentBehavior.CurrentState == AgentState.Moving)
        {
            if (distSqr <= DesiredMinimumDistanceSquared && hasMyLineOfSight)
            {
                MyDataCacheBehavior.AgentBehavior.StopMoving();
                OnDesiredDistanceMet();
            }
            else if ((a_targetTransform.position - LastMoveTo).sqrMagnitude > 100.0f)
            {
                MyDataCacheBehavior.AgentBehavior.OnEventMoveTo(a_targetTransform.position);
                LastMoveTo = a_targetTransform.position;
                return true;
            }
        }
        else if(distSqr > DesiredMaximumDistanceSquared || !hasMyLineOfSight)
        {
            MyDataCacheBehavior.AgentBehavior.OnEventMoveTo(a_targetTransform.position);
            LastMoveTo = a_targetTransform.position;
            return true;
        }
        // True only when a move order was issued on this call.
        return false;
    }

    /// <summary>
    /// Hook for subclasses, called right after stopping within the minimum distance.
    /// </summary>
    protected virtual void OnDesiredDistanceMet()
    {}
}
