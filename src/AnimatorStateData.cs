/// <summary>
/// Mirrors the AnimatorStateInfo class object with some additional functionality
/// </summary>

using UnityEngine;

/// <summary>
/// Only the state name is stored, so the same state can be looked up again by name.
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AnimatorStateData 
{
	public string m_name;

	public AnimatorStateData()
	{
	}
	
	public AnimatorStateData(string a_name)
	{ 
		m_name = a_name;
	}
}
