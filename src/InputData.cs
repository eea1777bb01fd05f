using UnityEngine;

/// <summary>
/// This class contains all of the data regarding an input event.
/// </summary>
public class InputData : EventData
{
	/// <summary>
	/// Zero until set.
	/// </summary>
	private Vector2 m_vInputPosition = Vector2.zero; 
	
	/// <summary>
	/// true if from a tap, false otherwise.
	/// </summary>
	public bool IsTap { get; set; }
	
	/// <summary>
	/// Gets the position that the input took place in.
	/// </summary>
	/// <returns></returns>
	public Vector2 GetInputPosition()
	{
		return m_vInputPosition;
	}

	/// <summary>
	/// Sets the position of the input.
	/// </summary>
	/// <param name="a_VInputPosition"></param>
	public void SetInputPosition( Vector2 a_VInputPosition )
	{
		m_vInputPosition = a_VInputPosition;
	}
}
