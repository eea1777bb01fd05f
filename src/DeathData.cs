using UnityEngine;


/// <summary>
/// This class contains all of the information about a death event.
/// </summary>
public class DeathData : EventData
{
	private GameObject	m_killer;	
	private GameObject 	m_attackSource;
	/// <summary>
	/// Both overrides default to false, so normal death handling applies unless one is set.
	/// </summary>
	private bool		m_fallDownOverride;
	private bool		m_eviscerateOverride; 
	
	/// <summary>
	/// Returns the killer object.
	/// </summary>
	/// <returns></returns>
	public GameObject GetKiller()
	{
		return m_killer;
	}
	
	/// <summary>
	/// Returns the attack source.
	/// </summary>
	/// <returns></returns>
	public GameObject GetSource()
	{
		return m_attackSource;
	}

	/// <summary>
	/// Returns fall down override (force no knockup).
	/// </summary>
	/// <returns></returns>
	public bool GetFallDownOverride()
	{
		return m_fallDownOverride;
	}

	/// <summary>
	/// Returns the eviscerate override (replace ragdoll with dismemberment and a new force).
	/// </summary>
	/// <returns></returns>
	public bool GetEviscerateOverride()
	{
		return m_eviscerateOverride;
	}
	
	/// <summary>
	/// Sets the killer object.
	/// </summary>
	/// <param name="a_killer"></param>
	public void SetKiller( GameObject a_killer )
	{
		m_killer = a_killer;
	}
	
	/// <summary>
	/// Sets the attack source.
	/// </summary>
	/// <param name="a_attackSource"></param>
	public void SetSource( GameObject a_attackSource )
	{
		m_attackSource = a_attackSource;
	}

	/// <summary>
	/// Sets whether to force no knockup.
	/// </summary>
	/// <param name="a_fallDown"></param>
	public void SetFallDownOverride( bool a_fallDown )
	{
		m_fallDownOverride = a_fallDown;
	}

	/// <summary>
	/// Sets the eviscerate override (replace ragdoll with dismemberment and a new force).
	/// </summary>
	/// <param name="a_eviscerate"></param>
	public void SetEviscerateOverride( bool a_eviscerate )
	{
		m_eviscerateOverride = a_eviscerate;
	}
}
