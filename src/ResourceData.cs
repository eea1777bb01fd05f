using UnityEngine;

/// <summary>
/// The container that will be passed with the event that will be send when a resource is updated.
/// </summary>
public class ResourceData : EventData
{
    /// <summary>
    /// Constructor.  To be used when there is no current resource.
    /// </summary>
    public ResourceData()
        : base()
    {
    }

    //Getters and Setters
    public PlayerDataManager.ResourceType ResourceType { get; set; }
    /// <summary>
    /// The amount and the change are stored independently. Nothing here checks that they agree.
    /// </summary>
    public int ResourceAmount { get; set; }
    public int ResourceChange { get; set; }
}
