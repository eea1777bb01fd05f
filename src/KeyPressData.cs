using UnityEngine;

/// <summary>
/// This class contains all of the important information regarding
/// a key press.
/// </summary>
public class KeyPressData : EventData
{
	private string m_key = string.Empty;
	
	/// <summary>
	/// Returns the key.
	/// </summary>
	/// <returns></returns>
	public string GetKey()
	{
		return m_key;
	}
	
	/// <summary>
	/// Sets the key.
	/// </summary>
	/// <param name="a_key"></param>
	public void SetKey( string a_key )
	{
		m_key = a_key;
	}
}
