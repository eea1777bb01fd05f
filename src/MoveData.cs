using UnityEngine;

/// <summary>
/// This class holds the data representing a move event.
/// </summary>
public class MoveData : EventData
{
	/// <summary>
	/// Not a hold and targeting the origin until set.
	/// </summary>
	private bool		m_isHold = false;
	private Vector3		m_targetLocation = Vector3.zero;
	
	/// <summary>
	/// Gets the target location.
	/// </summary>
	/// <returns>The target location.</returns>
	public Vector3 GetTargetLocation()
	{
		return m_targetLocation;
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="MoveData"/> is hold.
	/// </summary>
	/// <returns>true</returns>
	/// <c>false</c>
	public bool IsHold()
	{
		return m_isHold;
	}
	
	/// <summary>
	/// Sets the target location.
	/// </summary>
	/// <param name="a_targetLocation">A target location.</param>
	public void SetTargetLocation( Vector3 a_targetLocation )
	{
		m_targetLocation = a_targetLocation;
	}
	
	/// <summary>
	/// Sets a value indicating whether this <see cref="MoveData"/> is hold.
	/// </summary>
	/// <param name="a_isHold">true or false.</param>
	public void SetIsHold( bool a_isHold )
	{
		m_isHold = a_isHold;
	}

}
