using UnityEngine;

/// <summary>
/// Class to hold data for treasure event
/// </summary>
public class TreasureEventData : EventData
{
    /// <summary>
    /// Constructor
    /// </summary>
    public TreasureEventData()
    {
    }
    /// <summary>
    /// The gift reward data
    /// </summary>
    public GiftManager.GiftRewardData RewardData { get; set; }
}
