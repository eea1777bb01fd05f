using UnityEngine;

/// <summary>
/// This class contains all of the info regarding an event that happened with 
/// an ability.
/// </summary>
public class AbilityData : EventData
{
	/// <summary>
	/// Zero until SetAbilityId is called.
	/// </summary>
	protected int m_iAbilityId = 0;

	/// <summary>
	/// Gets or sets the instance of the ability.
	/// </summary>
	/// <value>The instance.</value>
	public AbilityInstance Instance
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the ability id.
	/// </summary>
	/// <returns></returns>
	public int GetAbilityId()
	{
		return m_iAbilityId;
	}

	/// <summary>
	/// Sets the ability id.
	/// </summary>
	/// <param name="a_iAbilityId"></param>
	public void SetAbilityId( int a_iAbilityId )
	{
		m_iAbilityId = a_iAbilityId;
	}
}
