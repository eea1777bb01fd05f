using UnityEngine;

/// <summary>
/// This class contains the information about a damage event.
/// </summary>
public class DamageData : EventData
{
	protected float 	m_fDamageAmount = 0.0f;
	protected GameObject m_targetObject; 
	
	/// <summary>
	/// Gets the damage amount.  
	/// NOTE:  The amount delivered may be different depending on shields and other factors.
	/// </summary>
	/// <returns>The damage amount.</returns>
	public float GetDamageAmount()
	{
		return m_fDamageAmount;
	}
	
	/// <summary>
	/// Gets the target object.
	/// </summary>
	/// <returns>The target object.</returns>
	public GameObject GetTargetObject()
	{
		return m_targetObject;
	}
	
	/// <summary>
	/// Sets the damage amount.
	/// </summary>
	/// <param name="a_fDmgAmount">A f dmg amount.</param>
	public void SetDamageAmount( float a_fDmgAmount )
	{
		m_fDamageAmount = a_fDmgAmount;
	}
	
	/// <summary>
	/// Sets the target object.
	/// </summary>
	/// <param name="a_targetObject">A target object.</param>
	public void SetTargetObject( GameObject a_targetObject )
	{
		m_targetObject = a_targetObject;
	}
}
