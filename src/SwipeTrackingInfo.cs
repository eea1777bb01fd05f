using UnityEngine;

/// <summary>
/// Where and when a swipe started and where it is now, in screen pixels and seconds.
/// </summary>
public class SwipeTrackingInfo
{
	public Vector2 StartPosition;
	public Vector2 CurrentPosition;
	public float StartTime;

	public Vector2 Delta
	{
		get { return CurrentPosition - StartPosition; }
	}
}
