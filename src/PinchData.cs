using UnityEngine;

/// <summary>
/// This contains the data about a pinching event.
/// </summary>
public class PinchData : EventData
{
	private float	m_pinchAmount;
	private Vector2	m_pinchCenter;
	
	/// <summary>
	/// Gets the amount that this pinch has pinched.
	/// </summary>
	/// <returns>The pinch amount.</returns>
	public float GetPinchAmount()
	{
		return m_pinchAmount;
	}
	
	/// <summary>
	/// Gets the pinch center.
	/// </summary>
	/// <returns>The pinch center.</returns>
	public Vector2 GetPinchCenter()
	{
		return m_pinchCenter;
	}
	
	/// <summary>
	/// Sets the pinch amount.
	/// </summary>
	/// <param name="a_pinchAmount">A pinch amount.</param>
	public void SetPinchAmount( float a_pinchAmount )
	{
		m_pinchAmount = a_pinchAmount;
	}
	
	/// <summary>
	/// Sets the pinch center.
	/// </summary>
	/// <param name="a_pinchCenter">A pinch center.</param>
	public void SetPinchCenter( Vector2 a_pinchCenter )
	{
		m_pinchCenter = a_pinchCenter;
	}

}
