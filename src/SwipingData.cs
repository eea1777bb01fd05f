using UnityEngine;

/// <summary>
/// This class contains all of the important information about
/// a swiping event.
/// </summary>
public class SwipingData : EventData
{
	/// <summary>
	/// Returns the swipe tracking information
	/// associated with this swipe.
	/// </summary>
	/// <returns>The swipe tracking info,</returns>
	public SwipeTrackingInfo GetSwipeTrackingInfo()
	{
		return m_trackingInfo;
	}

	/// <summary>
	/// Sets the tracking information for the swipe.
	/// </summary>
	/// <param name="a_trackingInfo">Tracking information.</param>
	public void SetTrackingInfo( SwipeTrackingInfo a_trackingInfo )
	{
		m_trackingInfo = a_trackingInfo;
	}

	/// <summary>
	/// Null until SetTrackingInfo is called.
	/// </summary>
	private SwipeTrackingInfo m_trackingInfo;
}
