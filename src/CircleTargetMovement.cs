/*
 * Circles the agent around a target in steps. Each time a new point is needed, an angle advances
 * by 30 degrees in a direction chosen at random in Initialize, and a random radius between the
 * desired minimum and maximum distances is picked. The agent is then sent to that point. When the
 * target changes, the angle restarts from the agent's bearing from the target. Points are clamped
 * by the client's tile map when one exists, and the distance settings and LastMoveTo come from
 * FollowTargetMovement.
 */
using System;
using UnityEngine;

public class CircleTargetMovement : FollowTargetMovement
{
	protected bool Clockwise { get; set; } 
	protected float Angle { get; set; } 
	protected Transform LastTarget { get; set; }
    protected GameTileMap TileMap { get; set; }

    /// <summary>
    /// Compared with the squared distance from the agent to its move point, so a new point is
    /// chosen once within 3 units (3 × 3 = 9).
    /// </summary>
    public static readonly float RECALCULATE_MOVE_TO_DIST_SQ = 9.0f;
    public static readonly float ANGLE_STEP = Mathf.PI / 6.0f; //30 deg
	
	public override AIMovementLogic Clone()
    {
        CircleTargetMovement clone = new CircleTargetMovement();
        clone.Initialize(MyDataCacheBehavior);
        clone.m_desiredMaximumDistance = m_desiredMaximumDistance;
        clone.m_desiredMinimumDistance = m_desiredMinimumDistance;
        clone.LastMoveTo = LastMoveTo;
        clone.DesiredMinimumDistanceSquared = DesiredMinimumDistanceSquared;
        clone.DesiredMaximumDistanceSquared = DesiredMaximumDistanceSquared;
        clone.Clockwise = Clockwise;
        clone.Angle = Angle;
        clone.LastTarget = LastTarget;
        clone.TileMap = TileMap;
        return clone;
    }
    
    public override bool Initialize(DataCacheBehavior a_myDCB)
    {
        if (!base.Initialize(a_myDCB))
        {
            return false;
        }
        
        // Range(0, 100) on ints gives 0 to 99, so this is an even chance of either direction.
        Clockwise = UnityEngine.Random.Range(0, 100) >= 50;
        LastTarget = null;
        if (MonoSingleton<BaseClient>.HasInstance)
        {
            TileMap = MonsterClient.Instance.TileMap;
        }
        return true;
    }

    public override void Update(Transform a_targetTransform)
    {
        if (a_targetTransform != null)
        {
            if (LastTarget != a_targetTransform)
            {
                // Vector from the target to the agent, flattened to the XZ plane. Atan2(z, x)
                // matches the Cos/Sin used to rebuild a direction below.
                Vector3 toTarget = MyDataCacheBehavior.Transform.position - a_targetTransform.position;
                toTarget.y = 0.0f;
                toTarget.Normalize();
                
                Angle = Mathf.Atan2(toTarget.z, toTarget.x);
            }

            float lastMoveToDist = (LastMoveTo - a_targetTransform.position).sqrMagnitude;
            // A new point is needed when the agent is stopped, when the old point has left the
            // min-to-max ring around a moving target, or when the agent is near it. With min 40
            // and max 70, an old point 80 away gives 6400 > 4900, so a new point is picked.
            bool recalculateMoveTo = !MyDataCacheBehavior.AgentBehavior.IsMoving() || lastMoveToDist > DesiredMaximumDistanceSquared ||
                lastMoveToDist < DesiredMinimumDistanceSquared || (LastMoveTo - MyDataCacheBehavior.Transform.position).sqrMagnitude < RECALCULATE_MOVE_TO_DIST_SQ;
            if (recalculateMoveTo)
            {
                Angle = Clockwise ? Angle + ANGLE_STEP : Angle - ANGLE_STEP;
                Vector3 newDirection = new Vector3(Mathf.Cos(Angle), 0.0f, Mathf.Sin(Angle));
                float distance = UnityEngine.Random.Range(m_desiredMinimumDistance, m_desiredMaximumDistance);
                LastMoveTo = a_targetTransform.position + newDirection * distance;
                if (TileMap != null)
                {
                    // Clamped using the agent's current position and the wanted point before the
                    // move is issued.
                    LastMoveTo = TileMap.ClampMoveTo(MyDataCacheBehavior.Transform.position, LastMoveTo);
                }
                MyDataCacheBehavior.AgentBehavior.OnEventMoveTo(LastMoveTo);
            }

            // Recorded after use, so the bearing is only recomputed when the target object
            // changes.
            LastTarget = a_targetTransform;
        }
    }
}
