using UnityEngine;

/// <summary>
/// This class contains the data associated with each attack.
/// </summary>
public class AttackData : EventData
{
	private GameObject				m_attacker;		
	private GameObject 				m_attackSource;
	private float 					m_fDmgAmount = 0f;
	private DamageFlag				m_eDamageFlags = DamageFlag.DF_NONE;
	/// <summary>
	/// Invalid until set.
	/// </summary>
	private Direction 				m_eDamageDirection = Direction.Invalid;	// Direction from where the attacker is attacking 
	protected bool 					m_bCritical = false;
	/// <summary>
	/// Defaults to true, so a hit is notified unless turned off.
	/// </summary>
	protected bool					m_bNotifyHit = true;
	
	protected bool					m_bEviscerateOverride = false;	
	/// <summary>
	/// Null until set; readers must check HasValue before using either location.
	/// </summary>
	protected Vector3?				m_vAttackOriginationLocation = null;				
	protected Vector3?				m_vAttackOriginatorLocation = null;				
	
	/// <summary>
	/// Returns the attacker.
	/// </summary>
	/// <returns></returns>
	public GameObject GetAttacker()
	{
		return m_attacker;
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
	/// Returns the damage amount.
	/// </summary>
	/// <returns></returns>
	public float GetDamage()
	{
		return m_fDmgAmount;
	}
	
	/// <summary>
	/// Returns the damage direction.
	/// </summary>
	/// <returns></returns>
	public Direction GetDamageDirection()
	{
		return m_eDamageDirection;
	}
	
	/// <summary>
	/// Returns the damage flags.
	/// </summary>
	/// <returns></returns>
	public DamageFlag GetDamageFlags()
	{
		return m_eDamageFlags;
	}
	
	/// <summary>
	/// Returns if attack was critical.
	/// </summary>
	/// <returns></returns>
	public bool IsCritical()
	{
		return m_bCritical;
	}
	
	/// <summary>
	/// Returns if the attacker should try to notify of the hit
	/// or not.
	/// </summary>
	/// <returns></returns>
	public bool NotifyHit()
	{
		return m_bNotifyHit;
	}

	/// <summary>
	/// Returns the eviscerate override
	/// </summary>
	/// <returns></returns>
	public bool Eviscerate()
	{
		return m_bEviscerateOverride;
	}


	/// <summary>
	/// Returns the AttackOrigLocation
	/// </summary>
	/// <returns></returns>
	public Vector3? GetAttackOrigLocation()
	{
		return m_vAttackOriginationLocation;
	}

	/// <summary>
	/// Returns the Attack Originator Location
	/// </summary>
	/// <returns></returns>
	public Vector3? GetAttackOriginatorLocation()
	{
		return m_vAttackOriginatorLocation;
	}
	
	/// <summary>
	/// Sets the attacker.
	/// </summary>
	/// <param name="attacker"></param>
	public void SetAttacker( GameObject a_attacker )
	{
		m_attacker = a_attacker;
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
	/// Sets the damage amount.
	/// </summary>
	/// <param name="a_fDmgAmount"></param>
	public void SetDamage( float a_fDmgAmount )
	{
		m_fDmgAmount = a_fDmgAmount;
	}
	
	/// <summary>
	/// Sets the damage flags.
	/// </summary>
	/// <param name="a_eDamageFlag"></param>
	public void SetDamageFlags( DamageFlag a_eDamageFlag )
	{
		m_eDamageFlags = a_eDamageFlag;
	}
	
	/// <summary>
	/// Sets the damage direction.
	/// </summary>
	/// <param name="a_vDamageDirection"></param>
	public void SetDamageDirection( Direction a_eDamageDirection )
	{
		m_eDamageDirection = a_eDamageDirection;
	}
	
	/// <summary>
	/// Sets if attack was critical.
	/// </summary>
	/// <param name="a_critical"></param>
	public void SetIsCritical( bool a_critical )
	{
		m_bCritical = a_critical;
	}

	/// <summary>
	/// Sets if the attack should try to notify the target of the hit
	/// </summary>
	/// <param name="a_bNotifyHit"></param>
	public void SetNotifyHit( bool a_bNotifyHit )
	{
		m_bNotifyHit = a_bNotifyHit;
	}

	/// <summary>
	/// Sets the eviscerate override
	/// </summary>
	/// <param name="a_bEviscerate"></param>
	public void SetEviscerate( bool a_bEviscerate )
	{
		m_bEviscerateOverride = a_bEviscerate;
	}

	/// <summary>
	/// Sets the origination location for proper death animations
	/// </summary>
	/// <param name="a_vOrigLocation"></param>
	public void SetOriginationLocation( Vector3 a_vOrigLocation )
	{
		m_vAttackOriginationLocation = a_vOrigLocation;
	}

	/// <summary>
	/// Sets the attack originator's location to be used in setting death animation.
	/// </summary>
	/// <param name="a_vOriginatorLocation"></param>
	public void SetOriginatorLocation( Vector3 a_vOriginatorLocation )
	{
		m_vAttackOriginatorLocation = a_vOriginatorLocation;
	}
}
