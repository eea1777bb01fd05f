using UnityEngine;

/// <summary>
/// This class contains the details about an object being created.
/// </summary>
public class ObjectData : EventData
{
	private GameObject			m_gameObject;
	private CoreObject 			m_coreObject;
	
	/// <summary>
	/// Gets the game object.
	/// </summary>
	/// <returns></returns>
	public GameObject GetGameObject()
	{
		return m_gameObject;
	}
	
	/// <summary>
	/// Gets the core object.
	/// </summary>
	/// <returns></returns>
	public CoreObject GetCoreObject()
	{
		return m_coreObject;
	}
	
	/// <summary>
	/// Sets the game object.
	/// </summary>
	/// <param name="a_gameObject"></param>
	public void SetGameObject( GameObject a_gameObject )
	{
		m_gameObject = a_gameObject;
	}
	
	/// <summary>
	/// Sets the core object.
	/// </summary>
	/// <param name="a_coreObject"></param>
	public void SetCoreObject( CoreObject a_coreObject )
	{
		m_coreObject = a_coreObject;
	}
}
