using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Move object action used to issue move commands that control the object in a sequenced way over multiple frames.
/// </summary>
[System.Serializable]
public class MoveObjectAction : KeyFrameAction
{
    /// <summary>
    /// Timeline name resolving to a GameObjectContextData that names the object to move. It is
    /// hashed in InitializeAction.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_objectTimelineID = string.Empty;

    /// <summary>
    /// Timeline name under which the MoveContextData is stored on the context, so later actions
    /// extend the same queue.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_moveTimelineID = string.Empty;

    /// <summary>
    /// List of Move Objects to execute over multiple frames.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_moves = new SerializedList( typeof(MoveAbstract) );
    
    /// <summary>
    /// If we have a chance to wipe out the current move before executing we set this value.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_clearQueue;
    
    /// <summary>
    /// Hashes of the timeline names. 0 means the timeline is unset.
    /// </summary>
    protected int m_hashedObjectTimelineID;
    protected int m_hashedMoveTimelineID;

    public MoveObjectAction()
    {
    }

    /// <summary>
    /// Takes prehashed ids and clears the strings, so InitializeAction will not rehash them.
    /// </summary>
    public MoveObjectAction(int a_hashedObjectTimelineID, int a_hashedMoveTimelineID)
    {
        m_hashedObjectTimelineID = a_hashedObjectTimelineID;
        m_hashedMoveTimelineID = a_hashedMoveTimelineID;
        m_objectTimelineID = null;
        m_moveTimelineID = null;
    }

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);

        if (!string.IsNullOrEmpty(m_moveTimelineID))
        {
            // Each string is cleared after hashing, so repeated initialization keeps the hash.
            m_hashedMoveTimelineID = ExtendedContextData.GenerateID(m_moveTimelineID);
            m_moveTimelineID = null;
        }
        if (!string.IsNullOrEmpty(m_objectTimelineID) )
        {
            m_hashedObjectTimelineID = ExtendedContextData.GenerateID(m_objectTimelineID);
            m_objectTimelineID = null;
        }
        // Be sure we have the right list type on after load (but before we use it)
        m_moves.SetListType(typeof(MoveAbstract));
        m_moves.LoadList();
    }

    /// <summary>
    /// Runs the action.  General note is that if you specify a movement to go relative +1u in the X direction
    /// and the next move is 1u also you will get a 2u movement in the X direction for the second move as the move
    /// is absolute rather than relative to where it was when the first move ended.
    /// </summary>
    /// <param name="a_context">The action context.</param>
    public override bool RunCommand(GameActionContext a_context)
    {
        // Validate our data.
        if (a_context != null)
        {
            GameObject gameObject = GetTargetObject( a_context );
            if (gameObject != null)
            {
                MoveContextData movementData = GetMoveContextData( a_context );
                // The new data is stored on the context only when a move timeline id exists.
                // Without one, each run creates a separate queue that is not kept on the context.
                bool install_move = movementData == null && m_hashedMoveTimelineID != 0;
                if (movementData == null)
                {
                    movementData = new MoveContextData();
                    // GameObject must be set before AddMove, because Context's setter caches the
                    // Transform from it.
                    movementData.GameObject = gameObject;
                    movementData.Owner = a_context;
                    if (install_move)
                    {
                        a_context.AddExtendedData(m_hashedMoveTimelineID, movementData);
                    }
                }
                else if (m_clearQueue)
                {
                    // First clear out our old move queue
                    movementData.Reset();
                }

                // Add the new moves to the queue
                foreach (MoveAbstract moveAction in m_moves)
                {
                    movementData.AddMove(moveAction);
                }

                // let it move!!!! FIRE!!!!
                movementData.Start();
            }
        }
        return true;
    }

    /// <summary>
    /// Moves keep running after the keyframe stops. The queue ends only when it empties or is
    /// Reset.
    /// </summary>
    public override void Stop(GameActionContext a_context)
    {
    }

    /// <summary>
    /// Picks the object in priority order: the existing move data's object, then the object
    /// timeline data, then the source object.
    /// </summary>
    protected GameObject GetTargetObject(GameActionContext a_context)
    {
        // start with null
        GameObject retrievedObject = null;

        if (a_context != null)
        {
            MoveContextData movementData = GetMoveContextData(a_context);
            // try move context data if we have a install move object we store them away on the context by injecting extended data by move timeline ID
            if (movementData != null)
            {
                retrievedObject = movementData.GameObject;
            }

            // if the user has specified an objecttimeline ID we use that to pick out the GameObject to move
            if (retrievedObject == null && m_hashedObjectTimelineID != 0)
            {
                GameObjectContextData timelineData = a_context.GetExtendedDataByType<GameObjectContextData>(m_hashedObjectTimelineID);
                if (timelineData != null)
                {
                    retrievedObject = timelineData.GameObject;
                }
            }
            
            // if we just have a source recorded (default spawn) then we'll go back to that
            if (retrievedObject == null && a_context.SourceGameObject != null)
            {
                retrievedObject = a_context.SourceGameObject;
            }
        }
        return retrievedObject;
    }

    /// <summary>
    /// Returns null when no move timeline id is set.
    /// </summary>
    protected MoveContextData GetMoveContextData(GameActionContext a_context)
    {
        // get a hold of the move 
        MoveContextData moveData = null;
        if (a_context != null && m_hashedMoveTimelineID != 0)
        {
            moveData = a_context.GetExtendedDataByType<MoveContextData>(m_hashedMoveTimelineID);
        }
        return moveData;
    }
}

/// <summary>
/// Base Move class
/// </summary>
[System.Serializable]
public abstract class MoveAbstract
{
    private MoveContextData m_context;

    protected MoveAbstract()
    {
    }

    public MoveContextData Context
    {
        get
        {
            return m_context;
        }
        set
        {
            m_context = value;
            // Transform and CoreObject are cached only when the context has a GameObject;
            // otherwise the earlier values are kept.
            if( value != null && value.GameObject != null )
            {
                Transform = value.GameObject.transform;
                CoreObject = value.GameObject.GetComponent< CoreObject >();
            }
        }
    }

    protected Transform Transform { get; private set; }
    protected CoreObject CoreObject { get; private set; }

    protected void SetPosition(Vector3 a_position)
    {
        // Without a cached Transform, the position change is silently dropped.
        if( Transform != null )
        {
            Transform.position = a_position;
        }
    }
    /// <summary>
    /// Clone this instance.
    /// </summary>
    public abstract MoveAbstract Clone();

    /// <summary>
    /// Starts the movement.
    /// </summary>
    /// <returns>True if the movement ended in 0 seconds, otherwise false.</returns>
    public abstract bool Start();

    /// <summary>
    /// Updates the movement.
    /// </summary>
    /// <param name="deltaTime">The amount of time that has elapsed since the last update</param>
    /// <returns>True if the movement has completed, otherwise false.</returns>
    public abstract bool Update(ref float a_deltaTime);
}

/// <summary>
/// Move over time movement class.
/// </summary>
[System.Serializable]
public class MoveOverTime : MoveAbstract
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_time;
    
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public Vector3 m_relativeDestination = Vector3.zero;
    
    protected float TimeRemaining { get; set; }
    protected Vector3 StartPosition { get; set; }
    protected Vector3 ToEndPosition { get; set; }

    public MoveOverTime()
    {
    }

    /// <summary>
    /// Clone this instance.
    /// </summary>
    public override MoveAbstract Clone()
    {
        MoveOverTime newMove = new MoveOverTime();
        newMove.m_time = m_time;
        newMove.m_relativeDestination = m_relativeDestination;
        return newMove;
    }

    /// <summary>
    /// Starts the movement.
    /// </summary>
    /// <returns>True if the movement ended in 0 seconds, otherwise false.</returns>
    public override bool Start()
    {
        bool ended = true;
        if ( Context != null && Context.GameObject != null )
        {
            // Get our origin for the move and our destination point.
            if ( Transform != null )
            {
                StartPosition = Transform.position;
                // Despite the name, this is an offset from StartPosition rather than an absolute
                // end point, captured when the move starts.
                ToEndPosition = m_relativeDestination;  //END
            }

            // When m_time is 0 or less, the move snaps immediately and Start reports it finished.
            if (m_time > 0.0f)
            {
                TimeRemaining = m_time;
                ended = false;
            }
            else
            {
                SetPosition( StartPosition + ToEndPosition );
            }
        }
        return ended;
    }

    /// <summary>
    /// Updates the movement.
    /// </summary>
    /// <param name="deltaTime">The amount of time that has elapsed since the last update, will be updated depending on if the movement finished overtime.</param>
    /// <returns>True if the movement has completed, otherwise false.</returns>
    public override bool Update(ref float a_deltaTime)
    {
        bool ended = false;
        if (m_time > 0.0f)
        {
            TimeRemaining -= a_deltaTime;
            if (TimeRemaining <= 0.0f)
            {
                // Overshoot time is handed back through a_deltaTime so the next move can use it,
                // for example 0.05 s left minus 0.066 s leaves 0.016 s.
                a_deltaTime = -TimeRemaining;
                TimeRemaining = 0.0f;
                ended = true;
            }
            // we want to scale the move by our current time factor
            float scale = (m_time - TimeRemaining) / m_time;
            SetPosition( StartPosition + ToEndPosition * scale );
        }
        return ended;
    }
}
