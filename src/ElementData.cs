using UnityEngine;

/// <summary>
/// This class holds all information regarding an element event.
/// </summary>
public class ElementData : EventData
{
	/// <summary>
	/// Animations are off until enabled.
	/// </summary>
	protected bool			m_bPlayAnimations = false;
	protected int 			m_iElementApplicationCount = 0;
	protected Element		m_element;
	
	/// <summary>
	/// Returns true if the element can play animations when applied,
	/// false otherwise.
	/// </summary>
	/// <returns></returns>
	public bool PlayAnimations()
	{
		return m_bPlayAnimations;
	}
	
	/// <summary>
	/// Returns the application count for the event.
	/// </summary>
	/// <returns></returns>
	public int GetApplicationCount()
	{
		return m_iElementApplicationCount;
	}
	
	/// <summary>
	/// Returns the element for the event.
	/// </summary>
	/// <returns></returns>
	public Element GetElement()
	{
		return m_element;
	}
	
	/// <summary>
	/// Sets if this element can play animations or not.
	/// </summary>
	/// <param name="a_bPlayAnimations"></param>
	public void SetPlayAnimations( bool a_bPlayAnimations )
	{
		m_bPlayAnimations = a_bPlayAnimations;
	}
	
	/// <summary>
	/// Sets the number of times the element has been applied.
	/// </summary>
	/// <param name="a_iApplicationCount"></param>
	public void SetApplicationCount( int a_iApplicationCount )
	{
		m_iElementApplicationCount = a_iApplicationCount;
	}
	
	/// <summary>
	/// Sets the element for this event.
	/// </summary>
	/// <param name="a_element"></param>
	public void SetElement( Element a_element )
	{
		m_element = a_element;
	}
}
