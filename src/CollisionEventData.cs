using UnityEngine;

/// <summary>
/// Container for collision information that will be sent with the collision event.
/// Contains: collision point (optional), collider (optional).
/// </summary>
public class CollisionEventData : EventData
{
    /// <summary>
    /// Constructor
    /// </summary>
    public CollisionEventData()
    {
        // Null marks the point or collider as unknown, so readers must check both.
        CollisionPoint = null;
        Collider = null;
    }

    //Getters and Setters
    public Vector3? CollisionPoint { get; set; }
    public Collider Collider { get; set; }

    ~CollisionEventData()
    {
        CollisionPoint = null;
        Collider = null;
    }
}
