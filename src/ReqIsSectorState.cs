/*
 * Requirement that passes only when the player's instance of the referenced sector is in
 * m_sectorState, which is Completed by default. It resolves the reference to an object, then to
 * its SectorDataTemplate, then to the player's SectorDataInstance. A missing object, template or
 * instance is logged as an error and fails the check.
 */
using UnityEngine;
using System;
using Platform.Logging;

[Serializable]
public class ReqIsSectorState : Requirement
{
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	[AssetRef.Set( 3, 4, 5 )]
	public AssetRef m_sectorRef = new AssetRef();

	/// <summary>
	/// Tested by equality, so exactly one state value passes.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SectorState m_sectorState = SectorState.Completed;
	
	public ReqIsSectorState() {}
	public ReqIsSectorState(ReqIsSectorState a_copy) : base( a_copy )
	{
		m_sectorRef = a_copy.m_sectorRef;
		m_sectorState = a_copy.m_sectorState;
	}
	
	public override Requirement Clone()
	{
		return new ReqIsSectorState(this);
	}
	
	public override bool TestRequirement(EventParticipant a_participant)
	{
		// Need the sector we are checking state of
		UnityEngine.Object sector = ( m_sectorRef != null ) ? m_sectorRef.GetObject() : null;
		if (sector == null)
		{
			Logger.LogError("Requirement", "[ReqIsSectorState] Trying to TestRequirement with public m_sectorRef as null.");
			return false;
		}
		
		// Get the sector data template
		SectorDataTemplate sectorDataTemplate = m_sectorRef.GetComponent< SectorDataTemplate >();
		if (sectorDataTemplate == null)
		{
			Logger.LogError("Requirement", "[ReqIsSectorState] No SectorDataTemplate on public GameObject m_sectorRef");
			return false;
		}
		
		// Check the sector's state
		if( MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null ) 
		{
			SectorDataInstance sectorDataInstance = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance( sectorDataTemplate );
			if (sectorDataInstance == null)
			{
				Logger.LogError("Requirement", "[ReqIsSectorState] Unable to get SectorDataInstance from sector template - " + sectorDataTemplate);
				return false;
			}
			
			return sectorDataInstance.State == m_sectorState;
		}
		
		// Reached when the client or its player data manager is unavailable; this case fails
		// without logging, unlike the missing-data cases above.
		return false;
	}
}
