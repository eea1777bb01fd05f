using UnityEngine;


//===============================================================
// This class holds the important info regarding a mind control event.
//===============================================================
public class MindControlData : EventData
{
	/// <summary>
	/// Null means the player is in control, so callers must not treat null as missing data.
	/// </summary>
	private GameObject	m_controller;	// Object that is controlling the creature;
	/// <summary>
	/// Setters never check for null, so the non-null promise on GetControlled depends on the
	/// callers.
	/// </summary>
	private GameObject	m_controlled;	// Object to go with the controller
	
	
	//=============================================================
	// Retrieves who is controlling this object.  This is null if the 
	// player is controlling the SC.
	//=============================================================
	public GameObject GetController()
	{
		return m_controller;
	}
	
	
	//=============================================================
	// Retrieves the controlled object.  This can never be null.
	//=============================================================
	public GameObject GetControlled()
	{
		return m_controlled;
	}
	
	
	//=============================================================
	// Sets who is controlling the controlled object.  Null means the player
	// is controlling the object.
	//=============================================================
	public void SetController( GameObject a_controller )
	{
		m_controller = a_controller;
	}
	
	
	//=============================================================
	// Sets who the controller is controlling.
	//=============================================================
	public void SetControlled( GameObject a_controlled )
	{
		m_controlled = a_controlled;
	}
}
